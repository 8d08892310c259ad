// Stand-in for the product's API server (a plain stand-in, not the real service).
using System.Security.Cryptography;

namespace ApiServer;

/// <summary>
/// Draws a digit code as a 24-bit BMP (which WPF's BitmapImage decodes) with a small built-in
/// 5x7 font, per-digit jitter and slant, and noise. No drawing library is needed.
/// </summary>
public static class CaptchaImage
{
    private const int Width = 160, Height = 60, Scale = 5;

    // Rows of each digit, top to bottom; bit 4 is the leftmost column.
    private static readonly int[][] Font =
    {
        new[] { 0b01110, 0b10001, 0b10011, 0b10101, 0b11001, 0b10001, 0b01110 }, // 0
        new[] { 0b00100, 0b01100, 0b00100, 0b00100, 0b00100, 0b00100, 0b01110 }, // 1
        new[] { 0b01110, 0b10001, 0b00001, 0b00010, 0b00100, 0b01000, 0b11111 }, // 2
        new[] { 0b11110, 0b00001, 0b00001, 0b01110, 0b00001, 0b00001, 0b11110 }, // 3
        new[] { 0b00010, 0b00110, 0b01010, 0b10010, 0b11111, 0b00010, 0b00010 }, // 4
        new[] { 0b11111, 0b10000, 0b11110, 0b00001, 0b00001, 0b10001, 0b01110 }, // 5
        new[] { 0b00110, 0b01000, 0b10000, 0b11110, 0b10001, 0b10001, 0b01110 }, // 6
        new[] { 0b11111, 0b00001, 0b00010, 0b00100, 0b01000, 0b01000, 0b01000 }, // 7
        new[] { 0b01110, 0b10001, 0b10001, 0b01110, 0b10001, 0b10001, 0b01110 }, // 8
        new[] { 0b01110, 0b10001, 0b10001, 0b01111, 0b00001, 0b00010, 0b01100 }, // 9
    };

    public static byte[] Draw(string digits)
    {
        var pixels = new byte[Width * Height * 3];    // RGB, top row first

        void Set(int x, int y, (byte R, byte G, byte B) c)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height) return;
            var i = (y * Width + x) * 3;
            (pixels[i], pixels[i + 1], pixels[i + 2]) = c;
        }

        // Light background, a little different each time.
        var background = Colour(220, 255);
        for (var y = 0; y < Height; y++)
            for (var x = 0; x < Width; x++)
                Set(x, y, background);

        // Lines behind the digits.
        for (var n = 0; n < 4; n++)
            Line(Set, Rnd(0, Width), Rnd(0, Height), Rnd(0, Width), Rnd(0, Height), Colour(120, 200));

        // Digits: each placed with a random offset and slant.
        for (var d = 0; d < digits.Length; d++)
        {
            var glyph = Font[digits[d] - '0'];
            var left = 12 + d * 36 + Rnd(-4, 5);
            var top = 12 + Rnd(-6, 7);
            var slant = Rnd(-3, 4) / 10.0;     // pixels of sideways shift per pixel of height
            var ink = Colour(0, 110);
            for (var row = 0; row < 7; row++)
                for (var col = 0; col < 5; col++)
                {
                    if ((glyph[row] >> (4 - col) & 1) == 0) continue;
                    for (var dy = 0; dy < Scale; dy++)
                        for (var dx = 0; dx < Scale; dx++)
                        {
                            var y = top + row * Scale + dy;
                            var x = left + col * Scale + dx + (int)Math.Round((Height / 2 - y) * slant);
                            Set(x, y, ink);
                        }
                }
        }

        // Speckles and a line over everything.
        for (var n = 0; n < 350; n++)
            Set(Rnd(0, Width), Rnd(0, Height), Colour(0, 255));
        Line(Set, 0, Rnd(10, Height - 10), Width - 1, Rnd(10, Height - 10), Colour(40, 140));

        return EncodeBmp(pixels, Width, Height);
    }

    /// <summary>A 24-bit uncompressed BMP: file header, BITMAPINFOHEADER, rows bottom-up in BGR padded to 4 bytes.</summary>
    public static byte[] EncodeBmp(byte[] rgb, int width, int height)
    {
        var rowSize = (width * 3 + 3) / 4 * 4;
        var imageSize = rowSize * height;
        using var stream = new MemoryStream();
        using var w = new BinaryWriter(stream);     // little-endian
        w.Write((byte)'B'); w.Write((byte)'M');
        w.Write(14 + 40 + imageSize);               // file size
        w.Write(0);                                 // reserved
        w.Write(14 + 40);                           // offset of the pixels
        w.Write(40);                                // info header size
        w.Write(width);
        w.Write(height);                            // positive: bottom-up
        w.Write((short)1);                          // planes
        w.Write((short)24);                         // bits per pixel
        w.Write(0);                                 // no compression
        w.Write(imageSize);
        w.Write(2835); w.Write(2835);               // 72 dpi
        w.Write(0); w.Write(0);                     // palette: none
        var row = new byte[rowSize];
        for (var y = height - 1; y >= 0; y--)
        {
            for (var x = 0; x < width; x++)
            {
                var i = (y * width + x) * 3;
                row[x * 3] = rgb[i + 2];
                row[x * 3 + 1] = rgb[i + 1];
                row[x * 3 + 2] = rgb[i];
            }
            w.Write(row);
        }
        w.Flush();
        return stream.ToArray();
    }

    private static void Line(Action<int, int, (byte, byte, byte)> set, int x0, int y0, int x1, int y1, (byte, byte, byte) c)
    {
        var steps = Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0));
        for (var i = 0; i <= steps; i++)
        {
            var t = steps == 0 ? 0 : (double)i / steps;
            set((int)Math.Round(x0 + (x1 - x0) * t), (int)Math.Round(y0 + (y1 - y0) * t), c);
        }
    }

    private static int Rnd(int min, int maxExclusive) => RandomNumberGenerator.GetInt32(min, maxExclusive);

    private static (byte, byte, byte) Colour(int min, int max)
        => ((byte)Rnd(min, max + 1), (byte)Rnd(min, max + 1), (byte)Rnd(min, max + 1));
}
