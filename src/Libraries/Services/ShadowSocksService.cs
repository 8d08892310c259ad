/*
 * Runs a ShadowSocks connection as Service number 4. ConnectAsync initializes, starts
 * RunConnection in the background and then waits for the outcome that RunConnection reports
 * through Connected or Canceled. RunConnection picks a free loopback port, starts
 * ShadowsocksController with the selected server's settings, then looks for a running privoxy
 * process and watches it for exit. If privoxy exits, everything is torn down and the service
 * reports a cancel or a drop depending on whether connecting had finished. DisconnectAsync kills
 * privoxy, stops the controller, removes the system proxy and waits before reporting Disconnected.
 */
using static CalmeRel.Models.ShadowSocks;
using CalmeRel.Repositories;
using CalmeRel.Services;
using CalmeRel.Utils;
using Polly;
using Polly.Retry;
using ShadowSocks.Controller;
using ShadowSocks.Model;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using Process = System.Diagnostics.Process;

namespace CalmeRel.Libraries.Services
{
    public class ShadowSocksService : Service<CalmeRel.Models.ShadowSocks.Server>
    {
        private ShadowsocksController _shadowSocksController;
        private AsyncRetryPolicy<Process> _privoxyProcessRetryPolicy;
        private Process _privoxyProcess;
        private readonly IServerSettingRepository _serverSettingRepository;

        public override long Id => 4;
        public override ServiceNames Name => ServiceNames.ShadowSocks;
        public override bool SupportsCancellation => false;

        public ShadowSocksService(IServerSettingRepository serverSettingRepository)
        {
            _serverSettingRepository = serverSettingRepository;
        }

        /// <summary>
        /// Returns true whenever WaitForConnectionAsync returns; the actual outcome reaches
        /// listeners through Connected or Canceled.
        /// </summary>
        public override async Task<bool> ConnectAsync()
        {
            await InitializeAsync();
            RunConnection();
            await WaitForConnectionAsync();
            return true;
        }
        public override async Task DisconnectAsync(ConnectionDropReason connectionDropReason)
        {
            Progress = ConnectionProgress.Disconnecting;
            // KillProcesses detaches ProcessExited before killing privoxy, so this planned
            // shutdown does not also report an unexpected drop.
            KillProcesses();

            if (_shadowSocksController != null)
                await Task.Run(() => _shadowSocksController.Stop());

            SystemProxy.UnsetProxy();
            // A fixed 7-second wait comes before Disconnected is reported.
            await Task.Delay(7 * 1000);
            Disconnected(connectionDropReason);
        }

        /// <summary>
        /// An async void method, so ConnectAsync does not await it. The result, a failure too, is
        /// reported through Connected or Canceled, which WaitForConnectionAsync observes.
        /// </summary>
        private async void RunConnection()
        {
            try
            {
                // A null result, meaning no privoxy found, is retried up to 10 times at 500 ms, so
                // 11 lookups over about 5 s before giving up with null.
                _privoxyProcessRetryPolicy = Policy.HandleResult<Process>(process => process == null).WaitAndRetryAsync(retryCount: 10, sleepDurationProvider: retryAttempt => TimeSpan.FromMilliseconds(500));

                var localPort = await Task.Run(GetFreePort);

                _shadowSocksController = new ShadowsocksController();

                var shadowSocksServer = new ShadowSocks.Model.Server
                {
                    method = ConnectionServer.Encryption,
                    password = ConnectionServer.Password,
                    plugin = ConnectionServer.PluginProgram,
                    plugin_opts = ConnectionServer.PluginOptions,
                    server = ConnectionServer.Address,
                    server_port = ConnectionServer.ServerPort,
                };

                // The controller listens on the local port just chosen and forwards to the
                // selected server with its encryption, password and plugin.
                await Task.Run(() => _shadowSocksController.Start(shadowSocksServer, localPort));

                _privoxyProcess = await WaitForPrivoxyProcessAsync();
                if (_privoxyProcess == null)
                {
                    Canceled(CancelReason.ErrorOccurred, "Unable to run Privoxy process.");
                    return;
                }
                // Exited fires only with EnableRaisingEvents set.
                _privoxyProcess.EnableRaisingEvents = true;
                _privoxyProcess.Exited += ProcessExited;

                // Connected is reported 3 seconds after privoxy is found.
                await Task.Delay(3 * 1000);

                Connected();
            }
            catch (Exception ex)
            {
                Canceled(CancelReason.ErrorOccurred, ex.Message);
            }
        }

        /// <summary>
        /// Stops everything first. If ConnectionTCS has not completed, the connection was still
        /// being set up and is reported Canceled; if it completed, it is reported as an unexpected
        /// drop; other task states report nothing.
        /// </summary>
        private async void ProcessExited(object sender, EventArgs e)
        {
            await ForceDisconnectAsync();

            switch (ConnectionTCS.Task.Status)
            {
                case TaskStatus.WaitingForActivation:
                    Canceled(CancelReason.Unexpected, null);
                    break;

                case TaskStatus.RanToCompletion:
                    Disconnected(ConnectionDropReason.Unexpected);
                    break;
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port. The socket is closed on return,
        /// which frees the port before the controller binds it.
        /// </summary>
        private int GetFreePort()
        {
            var ep = new IPEndPoint(IPAddress.Loopback, 0);
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.Bind(ep);
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }

        private async Task<Process> WaitForPrivoxyProcessAsync()
        {

            return await _privoxyProcessRetryPolicy.ExecuteAsync(async ct =>
            {
                // Takes the first process named privoxy, and CancellationTS stops both the lookup
                // and the retries.
                return await Task.Run(() => Process.GetProcessesByName(@"privoxy").FirstOrDefault(), CancellationTS.Token);
            }, CancellationTS.Token);
        }

        /// <summary>
        /// Refresh updates HasExited so that only a live process is killed, and the field is nulled
        /// so a repeated call does nothing.
        /// </summary>
        private void KillProcesses()
        {
            if (_privoxyProcess != null)
            {
                _privoxyProcess.Exited -= ProcessExited;
                _privoxyProcess.Refresh();
                if (!_privoxyProcess.HasExited)
                    _privoxyProcess.TryKill();
                _privoxyProcess.Dispose();
                _privoxyProcess = null;
            }
        }

        /// <summary>
        /// Unlike DisconnectAsync, it changes no Progress and reports nothing; the caller reports
        /// the result.
        /// </summary>
        public override async Task ForceDisconnectAsync()
        {
            if (_shadowSocksController != null)
                await Task.Run(() => _shadowSocksController.Stop());
            KillProcesses();
            SystemProxy.UnsetProxy();
        }
    }
}
