/*
 * VPN protocols, serialized by Json.NET as their names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CalmeRel
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum VpnProtocols
    {
        PPTP,
        L2TP,
        SSTP,
        IKEv2
    }
}
