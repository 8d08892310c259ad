// Stand-in for v2rayN's settings model (v2rayN.Mode): the client settings and one server with its
// transport. The local SOCKS inbound listens on SocksPort and the HTTP inbound on the port after it.
using System.Collections.Generic;

namespace v2rayN.Mode
{
    public enum ECoreType
    {
        v2fly_v5,
    }

    public enum EConfigType
    {
        Trojan,
    }

    public enum ESysProxyType
    {
        ForcedChange,
    }

    public class Config
    {
        public List<VmessItem> vmess { get; set; }

        public ESysProxyType sysProxyType { get; set; }

        /// <summary>Local SOCKS port, chosen by LoadConfig; the HTTP inbound uses the next port.</summary>
        internal int SocksPort { get; set; }

        internal int HttpPort => SocksPort + 1;
    }

    public class VmessItem
    {
        public ECoreType coreType { get; set; }

        public EConfigType configType { get; set; }

        public string address { get; set; }

        public int port { get; set; }

        /// <summary>The Trojan password.</summary>
        public string id { get; set; }

        /// <summary>Transport: tcp, ws, grpc or h2; empty means tcp.</summary>
        public string network { get; set; }

        public string headerType { get; set; }

        /// <summary>WebSocket or HTTP/2 path, or gRPC service name.</summary>
        public string path { get; set; }

        /// <summary>tls or none; empty means tls, which Trojan is built on.</summary>
        public string streamSecurity { get; set; }

        public string sni { get; set; }

        public List<string> alpn { get; set; }

        /// <summary>"true" or "1" accepts any server certificate.</summary>
        public string allowInsecure { get; set; }
    }
}
