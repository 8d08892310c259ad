/*
 * VPN.Server extends ServerBase with the protocols it supports, which Json.NET reads and writes as
 * enum names rather than numbers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CalmeRel.Models;

public class VPN
{
    public class Server : ServerBase
    {
        /// <summary>
        /// Protocols this server supports
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public List<VpnProtocols> Protocols { get; set; }
    }
}
