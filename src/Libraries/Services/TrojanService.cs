/*
 * Runs a Trojan connection through the v2rayN library. It reads transport and TLS settings from
 * the server-setting repository, builds a config, writes it to a temporary JSON file, starts the
 * v2ray core, switches the system proxy and then watches the v2ray process. ConnectAsync does not
 * await RunConnection, so the outcome is reported through the base-class calls Connected, Canceled
 * and Disconnected. Dispose is the shared teardown for errors, process exit and DisconnectAsync:
 * it stops the core, disposes the process job, kills the process if it is still running, and
 * resets the proxy. Cancellation is not supported.
 */
using CalmeRel.Models;
using static CalmeRel.Models.Trojan;
using CalmeRel.Repositories;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using v2rayN;
using v2rayN.Handler;
using v2rayN.Mode;

namespace CalmeRel.Libraries.Services
{
    /// <summary>
    /// Trojan service.
    /// </summary>
    public class TrojanService : CalmeRel.Services.Service<Server>
    {

        /// <summary>
        /// <see cref="TrojanService"/> identifier.
        /// </summary>
        public override long Id => 7;

        /// <summary>
        /// <see cref="TrojanService"/> name.
        /// </summary>
        public override ServiceNames Name
            => ServiceNames.Trojan;

        /// <summary>
        /// Configuration file path.
        /// </summary>
        private string _tempConfigFileName;

        /// <summary>
        /// Trojan process.
        /// </summary>
        private Process _v2RayProcess;

        /// <summary>
        /// Server setting repository.
        /// </summary>
        private readonly IServerSettingRepository _serverSettingRepository;

        /// <summary>
        /// Whether service supports cancellation.
        /// </summary>
        public override bool SupportsCancellation => false;

        /// <summary>
        /// Polly retry policy for getting <see cref="v2rayN"/> Process.
        /// </summary>
        private AsyncRetryPolicy<Process> _v2RayProcessRetryPolicy;

        /// <summary>
        /// <see cref="V2rayHandler"/> instance
        /// </summary>
        private V2rayHandler _v2RayHandler;

        /// <summary>
        /// Connect asynchronously.
        /// </summary>
        public override async Task<bool> ConnectAsync()
        {
            await InitializeAsync();

            // RunConnection is async void, so this call returns at its first await, and the rest
            // of the setup continues while WaitForConnectionAsync waits.
            RunConnection();

            await WaitForConnectionAsync();

            // Returns true whenever the wait completes; setup failures are reported through
            // Canceled in ErrorOccurred, not through a false result.
            return true;
        }


        public TrojanService(IServerSettingRepository serverSettingRepository)
        {
            _serverSettingRepository = serverSettingRepository;
        }


        private async void RunConnection()
        {
            // Retries up to 10 times, 500 ms apart, while the lookup returns null, so the process
            // search adds up to about 5 seconds of waiting after the first try.
            _v2RayProcessRetryPolicy = Policy<Process>
                .HandleResult(process => process == null)
                .WaitAndRetryAsync(10, retryAttempt => TimeSpan.FromMilliseconds(500));

            // A missing setting becomes an empty string, so none of these VmessItem fields
            // receives null.
            var lordanorAllowInsecure = _serverSettingRepository.FindValueByName("LordanorAllowInsecure") ?? string.Empty;

            var defaultAlpn = _serverSettingRepository.FindValueByName("LordanorAlpn") ?? string.Empty;
            // A value such as "h2,http/1.1" becomes two entries; an empty setting becomes a list
            // holding one empty string.
            var alpn = defaultAlpn.Split(',').ToList();

            var network = _serverSettingRepository.FindValueByName("LordanorTransportProtocol") ?? string.Empty;

            var sni = _serverSettingRepository.FindValueByName("LordanorSNI") ?? string.Empty;

            var path = _serverSettingRepository.FindValueByName("LordanorPath") ?? string.Empty;

            var streamSecurity = _serverSettingRepository.FindValueByName("LordanorTLS") ?? string.Empty;

            // The Trojan password travels in the id field, and configType selects the Trojan
            // protocol on the v2fly v5 core.
            var v2RayItem = new VmessItem
            {
                id = ConnectionServer.Password,
                address = ConnectionServer.Address,
                headerType = "none",
                allowInsecure = lordanorAllowInsecure,
                alpn = alpn,
                coreType = ECoreType.v2fly_v5,
                configType = EConfigType.Trojan,
                network = network,           
                sni = sni,
                path = path,
                streamSecurity = streamSecurity,
                port = ConnectionServer.Port
            };

            _v2RayHandler = new V2rayHandler();
            // A new Job is stored globally; Dispose disposes it and clears the reference.
            Global.processJob = new Job();
            // Stays true during startup and is cleared only after the system proxy has been
            // updated.
            Global.reloadV2ray = true;

            try
            {
                var config = new v2rayN.Mode.Config
                {
                    vmess = new()
                };

                config.vmess.Add(v2RayItem);

                ConfigHandler.LoadConfig(ref config);

                ConfigHandler.SetDefaultServer(ref config, v2RayItem); //是否为默认服务器

                config.sysProxyType = ESysProxyType.ForcedChange;

                var v2RayResult = V2rayConfigHandler.GenerateClientConfig(v2RayItem, null, out var msg, out var v2RayConfig);

                // The config file is written only when generation returns 0; otherwise its message
                // is reported.
                if (v2RayResult == 0)
                {
                    await CreateConfigFileAsync(v2RayConfig);
                }
                else
                {
                    ErrorOccurred(msg);
                    return;
                }

                _v2RayHandler.SetCore(config, v2RayItem);

                // v2ray
                _v2RayHandler.V2rayStart(_tempConfigFileName);

                await Task.Delay(1000);

                // Deletion failures are ignored, so a locked or already missing file does not stop
                // the connection.
                try
                {
                    File.Delete(_tempConfigFileName);
                }
                catch { }

                // system proxy

                SysProxyHandle.UpdateSysProxy(config, false);

                Global.reloadV2ray = false;

                _v2RayProcess = await WaitForV2RayProcessAsync();

                // HasExited covers a process that was found but had already ended; both cases tear
                // down through ErrorOccurred.
                if (_v2RayProcess == null || _v2RayProcess.HasExited)
                {
                    ErrorOccurred("Unable to run Lordanor process.");
                    return;
                }

                // Exited fires only when EnableRaisingEvents is set; from here on, an exit of this
                // process is handled by ProcessExited.
                _v2RayProcess.EnableRaisingEvents = true;
                _v2RayProcess.Exited += ProcessExited;
            }
            catch (Exception ex)
            {
                // Any exception during setup tears down through ErrorOccurred and skips the
                // Connected call below.
                ErrorOccurred(ex.Message);
                return;
            }

            // Connected is reported about 8 seconds after the core starts (1 s before the file
            // delete plus these 7 s), in addition to the time the process search takes.
            await Task.Delay(7000);

            Connected();
        }

        /// <summary>
        /// Polls for a process named "v2ray" until one is found or the retries run out; null if none is found.
        /// </summary>
        private async Task<Process> WaitForV2RayProcessAsync()
        {
        // Each attempt runs the lookup on the thread pool and takes the first process named v2ray;
        // CancellationTS stops both the retries and the lookup.
        return await _v2RayProcessRetryPolicy.ExecuteAsync(async ct =>
        {
            return await Task
                .Run(() => Process.GetProcessesByName("v2ray").FirstOrDefault(), CancellationTS.Token);
        }
        , CancellationTS.Token);
    }

        /// <summary>
        /// Teardown runs before the report, so listeners receive Canceled with ErrorOccurred only
        /// after the core, the process and the proxy are cleaned up.
        /// </summary>
        private void ErrorOccurred(string errorMessage)
        {
            Dispose();
            Canceled(CancelReason.ErrorOccurred, errorMessage);
        }

        /// <summary>
        /// Each part is null-checked and its field is cleared, so a repeated call skips work that
        /// is already done; the proxy reset runs on every call.
        /// </summary>
        private void Dispose()
        {
            if (_v2RayHandler != null)
            {
                _v2RayHandler.V2rayStop();
                _v2RayHandler = null;
                if (Global.processJob != null)
                {
                    Global.processJob.Dispose();
                    Global.processJob = null;
                }
            }

            if (_v2RayProcess != null)
            {
                // Unsubscribing first keeps the kill below from re-entering ProcessExited.
                _v2RayProcess.Exited -= ProcessExited;
                _v2RayProcess.Refresh();

                if (!_v2RayProcess.HasExited)
                {
                    _v2RayProcess.TryKill();
                }

                _v2RayProcess.Dispose();
                _v2RayProcess = null;
            }

            SysProxyHandle.ResetIEProxy();
        }

        /// <summary>
        /// Only a pending (WaitingForActivation) or completed connection reports anything. Any other task status
        /// is torn down silently.
        /// </summary>
        private void ProcessExited(object sender, EventArgs e)
        {
            Dispose();
            switch (ConnectionTCS.Task.Status)
            {
                // if the process is closed while we are still connecting, It means its unexpected.
                case TaskStatus.WaitingForActivation:
                    ConnectionTCS.SetCanceled();
                    Canceled(CancelReason.Unexpected);
                    break;

                // if the process is closed while we are connected.
                case TaskStatus.RanToCompletion:
                    Disconnected(ConnectionDropReason.Unexpected);
                    break;
            }
        }

        private async Task CreateConfigFileAsync(string configStr)
        {

            // Builds a name in the temp folder from a new GUID with a .json extension, so each run
            // writes its own file.
            _tempConfigFileName = Path.GetTempPath();
            var fileName = Path.ChangeExtension(Guid.NewGuid().ToString(), "json");
            _tempConfigFileName = Path.Combine(_tempConfigFileName, fileName);

            using (var outputFile = new StreamWriter(_tempConfigFileName))
            {
                await outputFile.WriteAsync(configStr);
                outputFile.Flush();
            }
        }


        /// <summary>
        /// Disconnect asynchronously.
        /// </summary>
        /// <param name="connectionDropReason">Specify how the connection is dropped.</param>
        public override async Task DisconnectAsync(ConnectionDropReason connectionDropReason)
        {
            // Exited is detached before Progress changes and Dispose kills the process, so this
            // planned stop is not reported as an unexpected drop.
            if (_v2RayProcess != null)
            {
                _v2RayProcess.Exited -= ProcessExited;
            }

            Progress = ConnectionProgress.Disconnecting;

            Dispose();

            // Waits 3 seconds after teardown, then reports Disconnected with the caller's reason.
            await Task.Delay(3000);
            Disconnected(connectionDropReason);
        }

        /// <summary>
        /// Cancel asynchronously.
        /// </summary>
        /// <param name="cancelReason"></param>
        public override Task CancelAsync(CancelReason cancelReason)
        {
            // SupportsCancellation is false, so this always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Needs no state from a connect: a fresh handler stops the core, then the proxy is reset
        /// and every process named v2ray is killed, with errors from the reset or the kills
        /// ignored.
        /// </summary>
        public override Task ForceDisconnectAsync()
        {
            var v2Handler = new V2rayHandler();
            v2Handler.V2rayStop();
            try
            {
                SysProxyHandle.ResetIEProxy();

                var processes = Process.GetProcessesByName("v2ray");
                foreach (Process process in processes)
                {
                    process.TryKill();
                }
            }
            catch
            {

            }

            return Task.CompletedTask;
        }
    }
}
