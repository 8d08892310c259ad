/*
 * Groups a network-list INetwork with its network and adapter GUIDs and its connection objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace CalmeRel.Models
{
	public class NetworkEntry
	{
		public NETWORKLIST.INetwork INetwork { get; set; }
		public Guid NetworkId { get; set; }
		public Guid AdapterId { get; set; }
		public List<NETWORKLIST.INetworkConnection> NetworkConnections { get; set; }
	}
}
