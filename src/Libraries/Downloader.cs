/*
 * Streams a URL's body into a file in 80 KB chunks, raising ProgressChanged after each chunk is
 * written.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace CalmeRel.Libraries
{
    /// <summary>
    /// Downloads a file to a path, reporting progress as it goes; the percentage is null while the
    /// size is unknown.
    /// </summary>
    public class Downloader
    {
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        public event ProgressChangedHandler ProgressChanged;

        public async Task StartDownload(string url, string path)
        {
            using var client = new HttpClient();
            // ResponseHeadersRead returns once the headers arrive, so the body is read as it comes
            // instead of buffered whole; a failure status throws before the file is created.
            using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            var totalFileSize = response.Content.Headers.ContentLength;
            using var input = await response.Content.ReadAsStreamAsync();
            using var output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);

            var buffer = new byte[81920];
            long totalBytesDownloaded = 0;
            int read;
            while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await output.WriteAsync(buffer, 0, read);
                totalBytesDownloaded += read;
                // ContentLength is null without a length header, and null or 0 gives a null
                // percentage; 40960 of 163840 bytes gives 25.
                double? percentage = totalFileSize > 0 ? 100.0 * totalBytesDownloaded / totalFileSize : null;
                ProgressChanged?.Invoke(totalFileSize, totalBytesDownloaded, percentage);
            }
        }
    }
}
