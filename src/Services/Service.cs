using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Wrappers;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace CalmeRel.Services
{
    /// <summary>
    /// Base of the connection services: holds the service info, its locations and the chosen
    /// server, and reports progress and outcome through the IService events.
    /// </summary>
    public abstract class Service<T> : IService, ITypedServer<T> where T : class, IServer
    {
        /// <summary>
        /// A connect attempt with no outcome after this long is canceled as timed out.
        /// </summary>
        private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(60);

        private ConnectionProgress _progress = ConnectionProgress.Disconnected;
        private List<Location> _locations = new List<Location>();

        protected TaskCompletionSource<bool> ConnectionTCS { get; private set; } = new TaskCompletionSource<bool>();
        protected CancellationTokenSource CancellationTS { get; private set; } = new CancellationTokenSource();
        protected string _username;
        protected string _password;

        public abstract long Id { get; }
        public abstract ServiceNames Name { get; }
        public ServiceInfo Info { get; private set; }
        public virtual bool SupportsCancellation => false;
        public virtual bool SupportsKillSwitch => false;
        public virtual bool HasExclusiveNetworkAdapter => false;
        public virtual string NetworkAdapterDescription => null;
        public virtual NetworkAdapter NetworkAdapter => null;
        public virtual NetworkInterface NetworkInterface => null;
        public T ConnectionServer { get; private set; }
        public IEnumerable<Location> Locations => _locations;
        public IEnumerable<IServer> Servers => _locations.SelectMany(l => l.Servers);

        public event Action<ConnectionProgress> OnProgressChanged;
        public event Action<ConnectionDropReason> OnDisconnected;
        public event Action<CancelReason, string> OnCanceled;
        public event Action OnConnected;

        public ConnectionProgress Progress
        {
            get => _progress;
            protected set
            {
                if (_progress == value)
                    return;
                _progress = value;
                OnProgressChanged?.Invoke(value);
            }
        }

        public abstract Task<bool> ConnectAsync();
        /// <summary>
        /// Only services that support cancellation override this.
        /// </summary>
        public virtual Task CancelAsync(CancelReason cancelReason) => throw new NotSupportedException();
        public abstract Task DisconnectAsync(ConnectionDropReason connectionDropReason);
        public abstract Task ForceDisconnectAsync();

        public void SetInfo(ServiceInfo serviceInfo) => Info = serviceInfo;

        public void SetLocations(List<Location> locations) => _locations = locations;

        public void SetServer(IServer server) => ConnectionServer = (T)server;

        /// <summary>
        /// Starts a connect attempt: new completion and cancellation sources, and the credentials,
        /// which are the service's master account when the server asks for it and the signed-in
        /// user's otherwise.
        /// </summary>
        protected Task InitializeAsync()
        {
            ConnectionTCS = new TaskCompletionSource<bool>();
            CancellationTS = new CancellationTokenSource();
            Progress = ConnectionProgress.Connecting;

            if (ConnectionServer.UseMasterAccount)
            {
                _username = Info.MasterUsername;
                _password = Info.MasterPassword;
            }
            else
            {
                var memoryCache = App.ServiceProvider.GetService<IMemoryCache>();
                _username = memoryCache.Get<string>("Username");
                _password = memoryCache.Get<string>("Password");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Waits for the attempt's outcome. A fault is reported as an error with its message and no
        /// outcome within the time-out as timed out; a cancel through CancelAsync or Canceled is
        /// reported by the code that canceled.
        /// </summary>
        protected async Task WaitForConnectionAsync()
        {
            var timeout = Task.Delay(ConnectionTimeout, CancellationTS.Token);
            var finished = await Task.WhenAny(ConnectionTCS.Task, timeout);

            if (finished == ConnectionTCS.Task)
            {
                if (ConnectionTCS.Task.IsFaulted)
                    Canceled(CancelReason.ErrorOccurred, ConnectionTCS.Task.Exception.InnerException.Message);
                return;
            }

            if (!timeout.IsCanceled)
            {
                await ForceDisconnectAsync();
                Canceled(CancelReason.TimedOut);
            }
        }

        protected void Connected()
        {
            ConnectionTCS.TrySetResult(true);
            // A late report after the attempt was canceled or failed changes nothing.
            if (ConnectionTCS.Task.Status != TaskStatus.RanToCompletion)
                return;
            Progress = ConnectionProgress.Connected;
            OnConnected?.Invoke();
        }

        protected void Canceled(CancelReason cancelReason, string message = null)
        {
            ConnectionTCS.TrySetCanceled();
            Progress = ConnectionProgress.Canceled;
            OnCanceled?.Invoke(cancelReason, message);
        }

        protected void Disconnected(ConnectionDropReason connectionDropReason)
        {
            Progress = ConnectionProgress.Disconnected;
            OnDisconnected?.Invoke(connectionDropReason);
        }
    }

    /// <summary>
    /// A connect attempt failed with the message the service gives.
    /// </summary>
    public class ConnectionErrorException : Exception
    {
        public ConnectionErrorException(string message) : base(message)
        {
        }
    }
}
