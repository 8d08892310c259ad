// Stand-in for v2rayN's configuration handlers (v2rayN.Handler): LoadConfig completes the settings
// given (nothing is read from disk), and GenerateClientConfig builds the v2ray client JSON: a SOCKS and
// an HTTP inbound on 127.0.0.1 and a Trojan outbound to the server.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using v2rayN.Mode;

namespace v2rayN.Handler
{
    public static class ConfigHandler
    {
        private const int DefaultLocalPort = 10808;

        /// <summary>The settings last loaded, whose ports the client config uses.</summary>
        internal static Config Current { get; private set; }

        public static void LoadConfig(ref Config config)
        {
            config = config ?? new Config();
            config.vmess = config.vmess ?? new System.Collections.Generic.List<VmessItem>();
            // Replaces any SocksPort the caller set with a newly found free pair on every call,
            // where v2rayN keeps the port saved in its settings; for example, with 10808 taken,
            // the SOCKS port becomes 10810.
            config.SocksPort = FindFreePortPair();
            Current = config;
        }

        public static void SetDefaultServer(ref Config config, VmessItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (config == null)
                LoadConfig(ref config);
            // Only adds the item if it is not already in the list; unlike v2rayN, it does not make
            // it the default server.
            if (!config.vmess.Contains(item))
                config.vmess.Add(item);
        }

        // The first pair of free loopback ports from 10808 on, for the SOCKS and HTTP inbounds.
        private static int FindFreePortPair()
        {
            for (int port = DefaultLocalPort; port < DefaultLocalPort + 200; port += 2)
            {
                if (IsFree(port) && IsFree(port + 1))
                    return port;
            }
            throw new InvalidOperationException("No free local port was found for the proxy.");
        }

        private static bool IsFree(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener.Stop();
            }
        }
    }

    public static class V2rayConfigHandler
    {
        /// <summary>
        /// Builds the client config for node into clientConfig; fileName is not used. Returns 0 on
        /// success, or -1 with the reason in msg.
        /// </summary>
        public static int GenerateClientConfig(VmessItem node, string fileName, out string msg, out string clientConfig)
        {
            clientConfig = string.Empty;
            try
            {
                if (node == null || string.IsNullOrWhiteSpace(node.address))
                {
                    msg = "No server address was given.";
                    return -1;
                }
                if (node.port <= 0 || node.port > 65535)
                {
                    msg = $"The server port {node.port} is not valid.";
                    return -1;
                }

                // The ports come from the last LoadConfig; if none ran, one runs here and picks
                // new free ports.
                Config config = ConfigHandler.Current;
                if (config == null)
                    ConfigHandler.LoadConfig(ref config);

                var root = new JObject
                {
                    ["log"] = new JObject { ["loglevel"] = "warning" },
                    ["inbounds"] = new JArray
                    {
                        new JObject
                        {
                            ["tag"] = "socks",
                            ["listen"] = "127.0.0.1",
                            ["port"] = config.SocksPort,
                            ["protocol"] = "socks",
                            ["settings"] = new JObject { ["auth"] = "noauth", ["udp"] = true },
                            ["sniffing"] = Sniffing(),
                        },
                        new JObject
                        {
                            ["tag"] = "http",
                            ["listen"] = "127.0.0.1",
                            ["port"] = config.HttpPort,
                            ["protocol"] = "http",
                            ["settings"] = new JObject(),
                            ["sniffing"] = Sniffing(),
                        },
                    },
                    ["outbounds"] = new JArray { TrojanOutbound(node) },
                };

                clientConfig = root.ToString(Formatting.Indented);

                msg = "The client configuration was generated.";
                return 0;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
        }

        private static JObject Sniffing()
        {
            return new JObject { ["enabled"] = true, ["destOverride"] = new JArray("http", "tls") };
        }

        private static JObject TrojanOutbound(VmessItem node)
        {
            string network = string.IsNullOrEmpty(node.network) ? "tcp" : node.network;
            string security = string.IsNullOrEmpty(node.streamSecurity) ? "tls" : node.streamSecurity;

            var stream = new JObject { ["network"] = network, ["security"] = security };
            // Other networks, such as kcp or quic, which v2rayN configures, get only their name
            // here.
            switch (network)
            {
                case "tcp":
                    if (!string.IsNullOrEmpty(node.headerType))
                        stream["tcpSettings"] = new JObject { ["header"] = new JObject { ["type"] = node.headerType } };
                    break;
                case "ws":
                    var ws = new JObject { ["path"] = node.path ?? string.Empty };
                    if (!string.IsNullOrEmpty(node.sni))
                        ws["headers"] = new JObject { ["Host"] = node.sni };
                    stream["wsSettings"] = ws;
                    break;
                case "grpc":
                    stream["grpcSettings"] = new JObject { ["serviceName"] = node.path ?? string.Empty };
                    break;
                case "h2":
                case "http":
                    var h2 = new JObject { ["path"] = string.IsNullOrEmpty(node.path) ? "/" : node.path };
                    if (!string.IsNullOrEmpty(node.sni))
                        h2["host"] = new JArray(node.sni);
                    stream["network"] = "h2";
                    stream["httpSettings"] = h2;
                    break;
            }

            if (security == "tls")
            {
                var tls = new JObject { ["allowInsecure"] = IsTrue(node.allowInsecure) };
                if (!string.IsNullOrEmpty(node.sni))
                    tls["serverName"] = node.sni;
                var alpn = (node.alpn ?? Enumerable.Empty<string>()).Select(a => a.Trim()).Where(a => a.Length > 0).ToArray();
                if (alpn.Length > 0)
                    tls["alpn"] = new JArray(alpn);
                stream["tlsSettings"] = tls;
            }

            // The outbound is Trojan whatever protocol the node was meant for, whereas v2rayN also
            // builds VMess, VLESS and Shadowsocks outbounds.
            return new JObject
            {
                ["tag"] = "proxy",
                ["protocol"] = "trojan",
                ["settings"] = new JObject
                {
                    ["servers"] = new JArray
                    {
                        new JObject { ["address"] = node.address.Trim(), ["port"] = node.port, ["password"] = node.id ?? string.Empty },
                    },
                },
                ["streamSettings"] = stream,
            };
        }

        private static bool IsTrue(string value)
        {
            value = value?.Trim();
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
