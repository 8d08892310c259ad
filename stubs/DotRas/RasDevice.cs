// Stand-in for DotRas (Windows remote-access dialing): the dialing devices. This stand-in reaches no
// remote-access service, so the system has no devices to offer.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DotRas
{
    public enum RasDeviceType
    {
        Vpn,
    }

    public sealed class RasDevice
    {
        private RasDevice()
        {
        }

        public string Name { get; }

        public RasDeviceType DeviceType { get; }

        public static ReadOnlyCollection<RasDevice> GetDevices()
        {
            return new List<RasDevice>().AsReadOnly();
        }
    }
}
