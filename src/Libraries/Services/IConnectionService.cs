/*
 * Declares connection control over a list of IService instances. SetService and SetServer select
 * one Service and one IServer, and ConnectAsync, DisconnectAsync and CancelAsync drive the
 * connection. State and Progress expose where the connection stands. The OnProgressChanged,
 * OnConnected, OnDisconnected and OnCanceled events have the same signatures as those on IService,
 * and further events report selection, state and reinitialization changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalmeRel.Libraries.Wrappers;
using CalmeRel.Libraries.Models;
using CalmeRel.Models;
using CalmeRel.Repositories;
using CalmeRel.Services;

namespace CalmeRel.Libraries.Services
{
    public interface IConnectionService
    {
        void InitializeServices();
        List<IService> Services { get; }
        IService Service { get; }

        IServer Server { get; }

        void ReInitializeServices();
        /// <summary>
        /// SetService takes a nullable id, so callers may pass null; the interface leaves open what
        /// null selects.
        /// </summary>
        void SetService(long? serviceId);
        void SetServer(IServer server);

        Task ConnectAsync();
        Task DisconnectAsync(ConnectionDropReason connectionDropReason);
        Task WaitForDisconnectAsync();
        /// <summary>
        /// For stopping a connect attempt that has not finished; a service whose
        /// SupportsCancellation is false is ended with its ForceDisconnectAsync.
        /// </summary>
        Task CancelAsync(CancelReason cancelReason);
        Task WaitForCancelAsync();
        ConnectionStates State { get; }
        event Action OnReInitialized;
        event Action<IService> OnServiceChanged;
        event Action<IServer> OnServerChanged;
        event Action<ConnectionStates> OnStateChanged;
        event Action<ConnectionProgress> OnProgressChanged;
        event Action OnConnected;
        event Action<ConnectionDropReason> OnDisconnected;
        event Action<CancelReason, string> OnCanceled;

        ConnectionProgress Progress { get; }
        Task ForceDisconnectAllServicesAsync();
    }
}
