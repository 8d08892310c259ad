/*
 * Tracks one network interface, its optional adapter and, once attached, a network-list INetwork
 * object whose connection state is mirrored into IsConnected. The constructor records the
 * interface and its GUID id. SetINetwork attaches the network object and refreshes at once, and
 * later calls to RefreshConnectivityStatus compare again. StatusChanged fires only when the
 * mirrored value flips.
 */
using System;
using System.Net.NetworkInformation;
using CalmeRel.Wrappers;
using NETWORKLIST;

namespace CalmeRel.Models
{
    public class Network
    {
        public event Action<Network, bool> StatusChanged;


        public Guid InterfaceId { get; set; }

        public Guid NetworkId { get; set; }

        public DateTime TimeAdded { get; private set; }
        public NetworkInterface Interface { get; set; }
        public NetworkAdapter Adapter { get; set; }

        public bool IsInternetNetwork { get; set; }
        public bool IsWatcherEnabled { get; private set; }
        public bool IsConnected { get; private set; }
        public INetwork INetwork { get; set; }

        public Network(NetworkInterface networkInterface, NetworkAdapter networkAdapter = null)
        {
            // Guid.Parse throws FormatException when the interface id is not GUID text.
            InterfaceId = Guid.Parse(networkInterface.Id);
            Interface = networkInterface;
            Adapter = networkAdapter;
            TimeAdded = DateTime.Now;
        }

        public void SetINetwork(INetwork inetwork, Guid networkId)
        {
            INetwork = inetwork;
            NetworkId = networkId;
            RefreshConnectivityStatus();
        }


        public void SetAdapter(NetworkAdapter networkAdapter)
        {
            Adapter = networkAdapter;
        }

        public void RefreshConnectivityStatus()
        {
            // IsConnected starts false, so attaching a connected network fires StatusChanged with
            // true, while attaching a disconnected one fires nothing.
            if (INetwork != null && IsConnected != INetwork.IsConnected)
            {
                IsConnected = INetwork.IsConnected;

                StatusChanged?.Invoke(this, IsConnected);
            }
        }
    }
}
