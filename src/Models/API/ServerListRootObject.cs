/*
 * Groups server lists by protocol: OpenVPN, Cisco, ShadowSocks, Trojan, WireGuard and a general
 * VPN list. Newtonsoft cannot create the IServer interface by itself, so every list is read
 * through JsonServerListConverter.
 */
using System.Collections.Generic;
using CalmeRel.Converters;
using Newtonsoft.Json;

namespace CalmeRel.Models.API;

public class ServerListRootObject
{
    [JsonConverter(typeof(JsonServerListConverter))]
    public List<IServer> OpenVPN { get; set; }

    [JsonConverter(typeof(JsonServerListConverter))]
    public List<IServer> Cisco { get; set; }

    [JsonConverter(typeof(JsonServerListConverter))]
    public List<IServer> ShadowSocks { get; set; }

    [JsonConverter(typeof(JsonServerListConverter))]
    public List<IServer> Trojan { get; set; }

    [JsonConverter(typeof(JsonServerListConverter))]
    public List<IServer> WireGuard { get; set; }

    [JsonConverter(typeof(JsonServerListConverter))]
    public List<IServer> VPN { get; set; }
}
