using System;
using System.Runtime.InteropServices;

namespace CalmeRel.Helpers
{
    /// <summary>
    /// Collection of native methods.
    /// </summary>
    static class NativeMethods
    {
        /// <summary>
        /// Retrieves the IPv4 routing table.
        /// </summary>
        [DllImport("iphlpapi", CharSet = CharSet.Auto)]
        public static extern int GetIpForwardTable(IntPtr pIpForwardTable,
            ref int pdwSize, bool bOrder);

        /// <summary>
        /// Adds a route to the routing table.
        /// </summary>
        [DllImport("iphlpapi", CharSet = CharSet.Auto)]
        public static extern int CreateIpForwardEntry(IntPtr pRoute);

        /// <summary>
        /// Deletes a route from the routing table.
        /// </summary>
        [DllImport("iphlpapi", CharSet = CharSet.Auto)]
        public static extern int DeleteIpForwardEntry(IntPtr pRoute);
    }
}
