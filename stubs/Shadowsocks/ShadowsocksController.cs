// Stand-in for Shadowsocks for Windows' controller (ShadowSocks.Controller.ShadowsocksController):
// Start runs sslocal from the application's Services\ShadowSocks folder as a SOCKS5 proxy on
// 127.0.0.1:localPort, runs privoxy there as an HTTP proxy on a free local port that forwards to it,
// and points the system proxy at privoxy. Stop ends both. Should sslocal end by itself, privoxy is
// ended too, so that whoever watches privoxy sees the connection go.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using ShadowSocks.Model;

namespace ShadowSocks.Controller
{
    public class ShadowsocksController
    {
        private readonly object _lock = new object();
        private Process _sslocal;
        private Process _privoxy;
        private string _sslocalConfig;
        private string _privoxyConfig;

        private static string Folder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Services", "ShadowSocks");

        /// <summary>
        /// Does not throw when something cannot be started or set: the failure is traced and what was
        /// started is stopped again, so privoxy is then missing.
        /// </summary>
        public void Start(Server server, int localPort)
        {
            if (server == null)
                throw new ArgumentNullException(nameof(server));

            lock (_lock)
            {
                Stop();
                try
                {
                    _sslocalConfig = WriteTempFile("json", SslocalConfig(server, localPort));
                    _sslocal = Run("sslocal.exe", "-c " + Quote(_sslocalConfig));

                    int httpPort = FreePort();
                    _privoxyConfig = WriteTempFile("txt", PrivoxyConfig(httpPort, localPort));
                    Process privoxy = _privoxy = Run("privoxy.exe", Quote(_privoxyConfig));

                    // Takes no lock: Stop may be waiting for sslocal to end while this runs.
                    _sslocal.Exited += (sender, e) => ProcessKiller.Kill(privoxy);
                    _sslocal.EnableRaisingEvents = true;

                    SystemProxy.SetProxy("127.0.0.1:" + httpPort);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Shadowsocks could not be started: " + ex.Message);
                    Stop();
                }
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                Kill(ref _sslocal);
                Kill(ref _privoxy);
                Delete(ref _sslocalConfig);
                Delete(ref _privoxyConfig);
            }
        }

        // The standard Shadowsocks client config, which sslocal reads with -c.
        private static string SslocalConfig(Server server, int localPort)
        {
            var config = new JObject
            {
                ["server"] = server.server,
                ["server_port"] = server.server_port,
                ["password"] = server.password,
                ["method"] = server.method,
                ["local_address"] = "127.0.0.1",
                ["local_port"] = localPort,
            };
            if (!string.IsNullOrWhiteSpace(server.plugin))
            {
                config["plugin"] = server.plugin;
                if (!string.IsNullOrWhiteSpace(server.plugin_opts))
                    config["plugin_opts"] = server.plugin_opts;
            }
            return config.ToString();
        }

        // Privoxy only forwards: no filtering, everything to the SOCKS5 proxy, no window or tray activity.
        private static string PrivoxyConfig(int httpPort, int socksPort)
        {
            return new StringBuilder()
                .AppendLine("listen-address 127.0.0.1:" + httpPort)
                .AppendLine("toggle 0")
                .AppendLine("forward-socks5 / 127.0.0.1:" + socksPort + " .")
                .AppendLine("max-client-connections 2048")
                .AppendLine("show-on-task-bar 0")
                .AppendLine("activity-animation 0")
                .AppendLine("hide-console")
                .ToString();
        }

        private static Process Run(string program, string arguments)
        {
            string executable = Path.Combine(Folder, program);
            if (!File.Exists(executable))
                throw new FileNotFoundException($"{program} was not found at {executable}.", executable);

            return Process.Start(new ProcessStartInfo(executable, arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                CreateNoWindow = true,
            });
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string WriteTempFile(string extension, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "ss-" + Guid.NewGuid().ToString("N") + "." + extension);
            File.WriteAllText(path, text);
            return path;
        }

        private static string Quote(string argument)
        {
            return "\"" + argument + "\"";
        }

        private static void Kill(ref Process process)
        {
            if (process == null)
                return;
            ProcessKiller.Kill(process);
            process.Dispose();
            process = null;
        }

        private static void Delete(ref string path)
        {
            if (path == null)
                return;
            try
            {
                File.Delete(path);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            path = null;
        }
    }
}
