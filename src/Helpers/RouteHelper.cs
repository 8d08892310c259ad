/*
 * Finds the IPv4 default route in RouteWrapper's table, the entry whose destination and mask are
 * both 0.0.0.0. It returns the first match, or null when there is none.
 */
using System.Collections.Generic;
using System.Net;
using CalmeRel.Models;

namespace CalmeRel.Helpers;

public class RouteHelper
{
    public static IPv4RouteEntry GetDefaultRoute()
    {
        List<IPv4RouteEntry> routes = RouteWrapper.GetRouteTable();

        foreach (IPv4RouteEntry route in routes)
            if (route.DestinationIP.Equals(IPAddress.Any) && route.SubnetMask.Equals(IPAddress.Any))
                return route;

        return null;
    }
}
