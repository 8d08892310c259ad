/*
 * A plain holder for one IPv4 routing table row: addresses as IPAddress and the other route
 * attributes as Int32, with no behavior.
 */
using System;
using System.Net;


namespace CalmeRel.Models
{
	public class IPv4RouteEntry
	{
		public IPAddress DestinationIP { get; set; }
		public IPAddress SubnetMask { get; set; }
		public IPAddress GatewayIP { get; set; }
		public Int32 InterfaceIndex { get; set; }
		public Int32 ForwardType { get; set; }
		public Int32 ForwardProtocol { get; set; }
		public Int32 ForwardAge { get; set; }
		public Int32 Metric { get; set; }
	}
}
