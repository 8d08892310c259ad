/*
 * Calls GetIpForwardTable twice: first with no buffer to learn the size, then to fill unmanaged
 * memory. Each MIB_IPFORWARDROW is then read at fixed offsets into an IPv4RouteEntry list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using CalmeRel.Models;

namespace CalmeRel.Helpers
{
    /// <summary>
    /// Reads the IPv4 routing table through GetIpForwardTable.
    /// </summary>
    public static class RouteWrapper
    {
        private const int ErrorInsufficientBuffer = 122;

        // MIB_IPFORWARDROW: 14 DWORDs, of which these are read.
        private const int RowSize = 14 * 4;
        /// <summary>
        /// Offsets 8 (policy) and 32 (next-hop AS) are the DWORDs left unread.
        /// </summary>
        private const int DestinationOffset = 0, MaskOffset = 4, NextHopOffset = 12, InterfaceIndexOffset = 16,
            TypeOffset = 20, ProtocolOffset = 24, AgeOffset = 28, MetricOffset = 36;

        public static List<IPv4RouteEntry> GetRouteTable()
        {
            var size = 0;
            // With a null buffer and size 0, the call must answer 122 and set size; any other
            // result throws before anything is allocated.
            var result = NativeMethods.GetIpForwardTable(IntPtr.Zero, ref size, true);
            if (result != ErrorInsufficientBuffer)
                throw new InvalidOperationException($"GetIpForwardTable failed with error {result}.");

            var table = Marshal.AllocHGlobal(size);
            try
            {
                result = NativeMethods.GetIpForwardTable(table, ref size, true);
                if (result != 0)
                    throw new InvalidOperationException($"GetIpForwardTable failed with error {result}.");

                var routes = new List<IPv4RouteEntry>();
                // The table begins with a DWORD row count, so rows start 4 bytes in, and row i is
                // at 4 + i * 56.
                var count = Marshal.ReadInt32(table);
                for (var i = 0; i < count; i++)
                {
                    var row = table + 4 + i * RowSize;
                    routes.Add(new IPv4RouteEntry
                    {
                        DestinationIP = ReadAddress(row, DestinationOffset),
                        SubnetMask = ReadAddress(row, MaskOffset),
                        GatewayIP = ReadAddress(row, NextHopOffset),
                        InterfaceIndex = Marshal.ReadInt32(row, InterfaceIndexOffset),
                        ForwardType = Marshal.ReadInt32(row, TypeOffset),
                        ForwardProtocol = Marshal.ReadInt32(row, ProtocolOffset),
                        ForwardAge = Marshal.ReadInt32(row, AgeOffset),
                        Metric = Marshal.ReadInt32(row, MetricOffset)
                    });
                }
                return routes;
            }
            finally
            {
                // Frees the buffer whether the rows were read or a call threw.
                Marshal.FreeHGlobal(table);
            }
        }

        private static IPAddress ReadAddress(IntPtr row, int offset) => new IPAddress((uint)Marshal.ReadInt32(row, offset));
    }
}
