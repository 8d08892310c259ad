/*
 * Started with StartAsync, it exposes the current InternetNetwork and raises events when that
 * network changes or disconnects and when the overall network status changes. FindNetwork returns
 * a Network that matches a predicate.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using CalmeRel.Models;

namespace CalmeRel.Services
{
    public interface INetworkManagerService
    {
        Task StartAsync();

        Network InternetNetwork { get; }

        event Action<Network> OnInternetNetworkDisconnected;
        event Action<Network> OnInternetNetworkChanged;
        event Action OnNetworkStatusChanged;
        Network FindNetwork(Func<Network, bool> predicate);
    }
}
