using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace CalmeRel.Tests
{
    /// <summary>
    /// Runs the stand-in API server of stubs/ApiServer on a free loopback port for the API tests,
    /// and keeps the captcha codes it logs.
    /// </summary>
    public sealed class ApiServerFixture : IDisposable
    {
        /// <summary>
        /// Matches a line such as "Captcha 12 for device abc: 4821". Group 1 is the captcha id and
        /// group 2 is the four-digit code.
        /// </summary>
        private static readonly Regex CaptchaLine = new Regex(@"Captcha (\d+) for device \S+: (\d{4})");
        private readonly Process _server;
        private readonly ConcurrentDictionary<int, string> _captchaCodes = new ConcurrentDictionary<int, string>();

        public string Url { get; }

        public ApiServerFixture()
        {
            Url = $"http://127.0.0.1:{FreePort()}/";

            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binary folder to the first ancestor that holds a stubs
            // folder. It then takes the first ApiServer.dll anywhere under stubs/ApiServer/bin, so
            // the stub must already be built; First throws if none is found.
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
                root = root.Parent;
            var serverDll = Directory.GetFiles(Path.Combine(root.FullName, "stubs", "ApiServer", "bin"), "ApiServer.dll", SearchOption.AllDirectories).First();

            _server = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", $"\"{serverDll}\" --urls {Url}")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WorkingDirectory = Path.GetDirectoryName(serverDll)
                }
            };
            var listening = new ManualResetEventSlim();
            _server.OutputDataReceived += (sender, e) =>
            {
                // A null line marks the end of the output stream.
                if (e.Data == null)
                    return;
                if (e.Data.Contains("Now listening on"))
                    listening.Set();
                var match = CaptchaLine.Match(e.Data);
                if (match.Success)
                    _captchaCodes[int.Parse(match.Groups[1].Value)] = match.Groups[2].Value;
            };
            _server.Start();
            _server.BeginOutputReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(60)))
                throw new InvalidOperationException("The stand-in API server did not start.");
        }

        /// <summary>
        /// The code the server drew for a captcha, as it logged it.
        /// </summary>
        public string CaptchaCode(int captchaId)
        {
            // Polls up to 50 times at 100 ms, about 5 seconds, because the log line can arrive
            // after the HTTP response. If the code never appears, the indexer throws
            // KeyNotFoundException.
            for (var i = 0; i < 50 && !_captchaCodes.ContainsKey(captchaId); i++)
                Thread.Sleep(100);
            return _captchaCodes[captchaId];
        }

        public static int FreePort()
        {
            // Binding port 0 makes the system assign an unused port. The listener reads that port
            // and stops at once, which frees the port for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!_server.HasExited)
                _server.Kill();
            _server.Dispose();
        }
    }
}
