using System.Collections.Generic;
using System.Net;
using CalmeRel.Models;

namespace CalmeRel.Helpers;

public class RouteHelper
{
    public static IPv4RouteEntry GetDefaultRoute()
    {
        List<IPv4RouteEntry> rts = RouteWrapper.GetRouteTable();

        foreach (IPv4RouteEntry rt in rts)
            if (rt.DestinationIP.Equals(IPAddress.Parse("0.0.0.0")) && rt.SubnetMask.Equals(IPAddress.Parse("0.0.0.0")))
                return rt;

        return null;
    }
}
