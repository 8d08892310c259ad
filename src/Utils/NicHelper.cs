using System.Linq;
using System.Net.NetworkInformation;
using CalmeRel.Helpers;

namespace CalmeRel.Utils
{
    public static class NicHelper
    {
        /// <summary>
        /// The interface that is up and carries the default route, or null when there is none.
        /// </summary>
        public static NetworkInterface GetDefaultNetwork()
        {
            var defaultRoute = RouteHelper.GetDefaultRoute();
            if (defaultRoute == null)
                return null;

            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.Supports(NetworkInterfaceComponent.IPv4))
                .FirstOrDefault(nic => nic.GetIPProperties().GetIPv4Properties()?.Index == defaultRoute.InterfaceIndex);
        }
    }
}
