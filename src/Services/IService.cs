/*
 * Describes one connection implementation, identified by Id and a ServiceNames value, carrying its
 * ServiceInfo, Locations and Servers. It reports through progress, connected, disconnected and
 * canceled events. ConnectAsync returns a bool; CancelAsync and DisconnectAsync take a reason,
 * while ForceDisconnectAsync takes none. SupportsCancellation, SupportsKillSwitch and the network
 * adapter members describe what the service can do.
 */
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Wrappers;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace CalmeRel.Services
{
    public interface IService
    {
        long Id { get; }
        ServiceNames Name { get; }
        ServiceInfo Info { get; }

        bool SupportsCancellation { get; }




        ConnectionProgress Progress { get; }

        event Action<ConnectionProgress> OnProgressChanged;
        event Action<ConnectionDropReason> OnDisconnected;
        event Action<CancelReason, string> OnCanceled;
        event Action OnConnected;

        bool SupportsKillSwitch { get; }
        bool HasExclusiveNetworkAdapter { get; }
        string NetworkAdapterDescription { get; }

        NetworkAdapter NetworkAdapter { get; }


        Task<bool> ConnectAsync();

        Task CancelAsync(CancelReason cancelReason);
        Task DisconnectAsync(ConnectionDropReason connectionDropReason);
        Task ForceDisconnectAsync();
        void SetInfo(ServiceInfo serviceInfo);
        void SetLocations(List<Location> locations);
        IEnumerable<Location> Locations { get; }
        IEnumerable<IServer> Servers { get; }
        void SetServer(IServer server);
        /// <summary>
        /// NetworkInterface is the System.Net.NetworkInformation type, separate from the
        /// NetworkAdapter property above.
        /// </summary>
        NetworkInterface NetworkInterface { get; }
    }
}
