/*
 * Sets and reads the DNS servers of one network interface. Writing goes through WMI: the first
 * IP-enabled Win32_NetworkAdapterConfiguration whose Caption contains the interface description
 * receives SetDNSServerSearchOrder, and every failure comes back as false. Reading uses the
 * interface's own IP properties and leaves out the address of the first gateway.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace CalmeRel.Wrappers
{
    public class DnsManager
    {
        public NetworkInterface Nic { get; private set; }

        public DnsManager(NetworkInterface nic)
        {
            this.Nic = nic;
        }

        public bool SetDns(string primaryDns = null, string secondaryDns = null)
        {
            try
            {
                using var networkConfigs = new ManagementClass("Win32_NetworkAdapterConfiguration");
                using var instances = networkConfigs.GetInstances();
                var adaptersList = instances.Cast<ManagementObject>();

                // Takes the first IP-enabled configuration whose Caption contains the interface
                // Description and that exposes SetDNSServerSearchOrder; FirstOrDefault gives null
                // when nothing matches.
                ManagementObject dnsConfig = adaptersList
                                .Where(x =>
                                            (bool)x["IPEnabled"]
                                            && (x["Caption"] as string).Contains(this.Nic.Description)
                                            && x.GetMethodParameters("SetDNSServerSearchOrder") != null
                                      )
                                .FirstOrDefault();

                if (dnsConfig is not null)
                {
                    var setDnsParams = dnsConfig.GetMethodParameters("SetDNSServerSearchOrder");
                    // Passing both values as null clears the static list, which UnsetDns relies
                    // on.
                    if (primaryDns is null && secondaryDns is null)
                        setDnsParams["DNSServerSearchOrder"] = null;
                    else
                        setDnsParams["DNSServerSearchOrder"] = new[] { primaryDns, secondaryDns };
                    dnsConfig.InvokeMethod("SetDNSServerSearchOrder", setDnsParams, null);
                    // True means a matching configuration was found and the invoke did not throw;
                    // the method's ReturnValue is not read.
                    return true;
                }
            }
            catch
            {

            }
            // Reached when no configuration matched or any step threw.
            return false;
        }

        public bool UnsetDns()
        {
            return SetDns(null, null);
        }

        public string[] GetCurrentDns()
        {
            try
            {
                var ipProps = Nic.GetIPProperties();

                var defaultGateway = ipProps.GatewayAddresses.FirstOrDefault()?.Address.ToString();
                return ipProps.DnsAddresses?.Select(x => x.ToString())
                    .Where(x => x != defaultGateway)
                    .ToArray();
            }
            catch
            {
                // Null here on any exception; the result is also null when DnsAddresses is null.
                return null;
            }
        }
    }
}
