/*
 * Holds a captcha's id and its image as Base64 text.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace CalmeRel.Models.API;

public class CaptchaSession
{
    public int Id { get; set; }

    public string Data { get; set; }

    /// <summary>
    /// Each read decodes Data again and builds a new BitmapImage.
    /// </summary>
    public BitmapImage Image => GetImage();

    public BitmapImage GetImage()
    {
        // Invalid Base64 in Data makes this throw a FormatException.
        byte[] binaryData = System.Convert.FromBase64String(Data);

        BitmapImage bi = new BitmapImage();
        bi.BeginInit();
        bi.StreamSource = new MemoryStream(binaryData);
        bi.EndInit();
        return bi;
    }
}
