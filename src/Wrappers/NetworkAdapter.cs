/*
 * Wraps one network interface together with its Win32_NetworkAdapter and
 * Win32_NetworkAdapterConfiguration WMI objects, both located by the interface GUID. Initialize is
 * the only public way to build one, and it throws unless both objects are found. Properties are a
 * snapshot taken once at construction and are not refreshed after later changes. Most operations
 * run a WMI method on a worker thread and report success when its return code is 0; IPv6 is turned
 * off through a PowerShell Disable-NetAdapterBinding call instead.
 */
using System;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace CalmeRel.Wrappers
{
    public class NetworkAdapter
    {
        #region Properties

        public Guid AdapterId { get; private set; }

        public string IPAddress { get; private set; }

        public string SubnetMask { get; private set; }

        public string DefaultGateway { get; private set; }

        public bool DHCPEnabled { get; private set; }

        public bool IPv6Enabled { get; private set; }

        public bool IsEnabled { get; private set; }

        /// <summary>
        /// <see cref="System.Net.NetworkInformation.NetworkInterface"/>
        /// </summary>
        public NetworkInterface NetworkInterface { get; private set; }
        private ManagementObject AdapterMO { get; set; }
        private ManagementObject ConfigMO { get; set; }

        #endregion



        #region Initializers

        /// <summary>
        /// Initializes an instance of the <see cref="NetworkAdapter"/> class.
        /// </summary>
        /// <param name="networkInterface"></param>
        /// <returns></returns>
        public static NetworkAdapter Initialize(NetworkInterface networkInterface)
        {
            // Guid.Parse throws if the interface Id is not a GUID; a missing WMI object then
            // throws ArgumentNullException, so callers must handle both.
            var id = Guid.Parse(networkInterface.Id);
            var adapterMO = FindAdapterByGuid(id);

            if (adapterMO is null)
                throw new ArgumentNullException(nameof(adapterMO));

            var configMO = FindAdapterConfigByGuid(id);

            if (configMO is null)
                throw new ArgumentNullException(nameof(configMO));

            return new NetworkAdapter(networkInterface, adapterMO, configMO);
        }

        protected NetworkAdapter(NetworkInterface networkInterface, ManagementObject adapterMO, ManagementObject configMO)
        {
            AdapterId = Guid.Parse(networkInterface.Id);
            NetworkInterface = networkInterface;
            AdapterMO = adapterMO;
            ConfigMO = configMO;

            // Update properties
            SetProperties();
        }

        private void SetProperties()
        {
            // WMI may return null for these arrays; the ?. below then leaves the property null.
            // The DHCPEnabled cast has no such guard.
            var ips = (string[])ConfigMO["IPAddress"];
            var subnets = (string[])ConfigMO["IPSubnet"];
            var gateways = (string[])ConfigMO["DefaultIPGateway"];
            var dhcp = (bool)ConfigMO["DHCPEnabled"];

            IPAddress = ips?.FirstOrDefault();
            SubnetMask = subnets?.FirstOrDefault();
            DefaultGateway = gateways?.FirstOrDefault();
            DHCPEnabled = dhcp;

            IsEnabled = (bool)AdapterMO["NetEnabled"];
            // Reports whether the interface supports IPv6, not whether the binding is enabled.
            IPv6Enabled = NetworkInterface.Supports(NetworkInterfaceComponent.IPv6);
        }

        #endregion

        #region Public Methods

        public async Task<bool> EnableAdapterAsync()
        {
            var result = await Task.Run(() => AdapterMO.InvokeMethod("Enable", null));
            // The single-argument InvokeMethod returns the method's return code as an object; 0
            // counts as success.
            return (uint)result == 0;
        }

        public async Task<bool> DisableAdapterAsync()
        {
            var result = await Task.Run(() => AdapterMO.InvokeMethod("Disable", null));
            return (uint)result == 0;
        }

        /// <summary>
        /// The mask defaults to 255.255.255.0. The call returns false without changes when IP is
        /// not enabled on the configuration.
        /// </summary>
        public async Task<bool> SetStaticIpAsync(string ipAddress, string subnetMask = "255.255.255.0")
        {
            if (!(bool)ConfigMO["IPEnabled"])
                return false;

            // Set IP
            var newIp = ConfigMO.GetMethodParameters("EnableStatic");
            newIp["IPAddress"] = new[] { ipAddress };
            newIp["SubnetMask"] = new[] { subnetMask };

            var setIp = await Task.Run(() => ConfigMO.InvokeMethod("EnableStatic", newIp, null));

            return (uint)setIp["ReturnValue"] == 0;
        }

        public async Task<bool> UnsetStaticIpAsync()
        {
            if (!(bool)ConfigMO["IPEnabled"])
                return false;

            // Unset IP
            var setIp = await Task.Run(() => ConfigMO.InvokeMethod("EnableDHCP", null, null));

            return (uint)setIp["ReturnValue"] == 0;
        }

        public async Task<bool> SetDnsAsync(string primaryDns = null, string secondaryDns = null)
        {
            // Set DNS
            var setDnsParams = await Task.Run(() => ConfigMO.GetMethodParameters("SetDNSServerSearchOrder"));
            // Passing both as null sends a null search order, which clears the static DNS list;
            // this is what UnsetDnsAsync relies on.
            if (primaryDns is null && secondaryDns is null)
                setDnsParams["DNSServerSearchOrder"] = null;
            else
                setDnsParams["DNSServerSearchOrder"] = new[] { primaryDns, secondaryDns };


            var setDns = await Task.Run(() => ConfigMO.InvokeMethod("SetDNSServerSearchOrder", setDnsParams, null));

            return (uint)setDns["ReturnValue"] == 0;
        }

        public async Task<bool> UnsetDnsAsync()
        {
            return await SetDnsAsync();
        }

        public async Task<bool> SetDefaultGatewayAsync(string ipAddress)
        {
            if (!(bool)ConfigMO["IPEnabled"])
                return false;

            // Set gateway
            var newGateway = ConfigMO.GetMethodParameters("SetGateways");
            newGateway["DefaultIPGateway"] = new[] { ipAddress };

            var setGateway = await Task.Run(() => ConfigMO.InvokeMethod("SetGateways", newGateway, null));

            return (uint)setGateway["ReturnValue"] == 0;
        }

        public async Task<bool> DisableIPv6Async()
        {
            // The TaskCompletionSource turns PowerShell's state-change event into an awaitable
            // task.
            var tcs = new TaskCompletionSource<bool>();
            var powershell = PowerShell.Create(RunspaceMode.NewRunspace);
            var output = new PSDataCollection<PSObject>();

            powershell.AddCommand("Disable-NetAdapterBinding")
                .AddParameter("Name", NetworkInterface.Name)
                .AddParameter("ComponentID", "ms_tcpip6");
            // The handler is attached before BeginInvoke so no state change is missed. Failed or
            // Stopped with a Reason rethrows that exception to the awaiter, without one it yields
            // false, and Completed yields true; each terminal state disposes the PowerShell
            // instance.
            powershell.InvocationStateChanged += (sender, e) =>
            {
                switch (e.InvocationStateInfo.State)
                {
                    case PSInvocationState.Failed:
                    case PSInvocationState.Stopped:
                        {
                            if (e.InvocationStateInfo.Reason != null)
                                tcs.SetException(e.InvocationStateInfo.Reason);
                            else
                                tcs.SetResult(false);
                            powershell.Dispose();
                            break;
                        }
                    case PSInvocationState.Completed:
                        {
                            tcs.SetResult(true);
                            powershell.Dispose();
                            break;
                        }
                }
            };

            // Runs with no input; results go to the output collection, which is never read.
            powershell.BeginInvoke<PSObject, PSObject>(null, output);

            return await tcs.Task;
        }

        public T GetValue<T>(string propertyName)
        {
            // The cast throws when the stored value is not a T, including a null value read as a
            // value type.
            return (T)AdapterMO[propertyName];
        }

        public T GetConfigValue<T>(string propertyName)
        {
            return (T)ConfigMO[propertyName];
        }

        #endregion



        #region Wmi Static Functions

        private static ManagementObject FindAdapterByGuid(Guid adapterGuid)
        {
            // Formats the GUID upper-case inside braces, e.g. "{0A1B...}", and quotes it into the
            // WQL text.
            var wmiGuid = $"{'{'}{adapterGuid.ToString().ToUpper()}{'}'}";
            // Only adapters with a connection name (NetConnectionId not null) can match.
            var select = new SelectQuery($"SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionId != NULL AND GUID = '{wmiGuid}'");

            using var searcher = new ManagementObjectSearcher(select);
            using var objects = searcher.Get();

            // The first match or null; Initialize turns null into an exception.
            return objects.Cast<ManagementObject>().FirstOrDefault();
        }

        private static ManagementObject FindAdapterConfigByGuid(Guid adapterGuid)
        {
            var wmiGuid = $"{'{'}{adapterGuid.ToString().ToUpper()}{'}'}";
            // Configurations are matched on SettingID, which holds the same braced GUID.
            var select = new SelectQuery($"SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID = '{wmiGuid}'");

            using var searcher = new ManagementObjectSearcher(select);
            using var objects = searcher.Get();

            return objects.Cast<ManagementObject>().FirstOrDefault();
        }
        #endregion
    }
}
