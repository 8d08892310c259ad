/*
 * Runs the openconnect executable as a hidden child process, gives it the password on stdin and
 * turns its output lines into connection events for the base Service. ConnectAsync initializes,
 * starts the process through RunConnection without awaiting it, then awaits
 * WaitForConnectionAsync. OutputDataReceived and ProcessExited report success or failure by
 * calling Connected, Canceled or Disconnected. One process field is shared by the start code, the
 * handlers and Dispose.
 */
using static CalmeRel.Models.Cisco;
using CalmeRel.Properties;
using CalmeRel.Repositories;
using CalmeRel.Models;
using CalmeRel.Libraries;

using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Linq;

namespace CalmeRel.Services
{
	public class CiscoService : Service<Server>
	{
		private Process _openConnectProcess;
		private readonly IServerSettingRepository _serverSettingRepository;
		private readonly object _logLock = new object();

		private string _serviceRootDir => Config.ServicesDirectory + "\\OpenConnect";
		private string _processName => "openconnect";
		private string _serviceFileName => _serviceRootDir + "\\" + _processName + ".exe";

		//settings
		public override bool SupportsCancellation { get => true; }

		public CiscoService(IServerSettingRepository serverSettingRepository)
		{
			// deps
			this._serverSettingRepository = serverSettingRepository;
		}

		// members

		public override long Id { get => 2; }

		public override ServiceNames Name { get => ServiceNames.Cisco; }

		public override async Task<bool> ConnectAsync()
		{
			await InitializeAsync();

			RunConnection();

			await WaitForConnectionAsync();

			return true;
		}

		/// <summary>
		/// Wraps a value in double quotes for a Windows command line. Backslashes before a quote
		/// are doubled and the quote is escaped, and trailing backslashes are doubled so they
		/// cannot escape the closing quote. For example, a\"b (backslash, then quote) becomes
		/// "a\\\"b", pw\ becomes "pw\\", and null becomes an empty quoted pair.
		/// </summary>
		private static string QuoteArgument(string value)
		{
			if (value == null) return "\"\"";
			value = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
			value = Regex.Replace(value, "(\\\\+)$", "$1$1");
			return "\"" + value + "\"";
		}

		private async void RunConnection()
		{
			try
			{
				// Address holds the host and the SNI name separated by a comma. With parts h and s
				// and port 443, the arguments read h:443 --sni s, and a port of 0 leaves the host
				// bare. An address without a comma throws on addressParts[1], which lands in the
				// catch below.
				var addressParts = ConnectionServer.Address.Split(',');
				var address = addressParts[0];
				if (ConnectionServer.Port != 0)
					address = address + ":" + ConnectionServer.Port;
				var argument = "--user=" + QuoteArgument(_username) + " " + address + "  --sni " + addressParts[1] + " " + _serverSettingRepository.FindValueByName("CiscoParam");

				var startInfo = new ProcessStartInfo
				{
					FileName = _serviceFileName,
					Arguments = argument + " --passwd-on-stdin",
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden
				};

				_openConnectProcess = new Process
				{
					StartInfo = startInfo,
					EnableRaisingEvents = true
				};
				_openConnectProcess.OutputDataReceived += OutputDataReceived;
				_openConnectProcess.ErrorDataReceived += OutputDataReceived;
				_openConnectProcess.Exited += ProcessExited;

				_openConnectProcess.Start();

				await Task.Delay(2000);//give some time to see if will fork to background or not

				// The field is rechecked after the wait because Dispose, called from ProcessExited
				// or a cancel, may have cleared it. Output reading only starts here, after the
				// password has been written.
				if (_openConnectProcess != null)
				{
					_openConnectProcess.Refresh();
					if (!_openConnectProcess.HasExited)
					{
						_openConnectProcess.StandardInput.WriteLine(_password);
						_openConnectProcess.BeginOutputReadLine();
						_openConnectProcess.BeginErrorReadLine();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorOccurred(ex.Message);
			}
		}

		/// <summary>
		/// A connection task that is still pending (WaitingForActivation) means the process died
		/// while connecting, and this is reported as a cancel. A completed task means it died after
		/// connecting, and this is reported as a drop. Other task states are ignored.
		/// </summary>
		private void ProcessExited(object sender, EventArgs e)
		{
			var taskStatus = ConnectionTCS.Task.Status;

			if (taskStatus == TaskStatus.WaitingForActivation)
			{
				Dispose();
				Canceled(CancelReason.Unexpected);
			}
			else if (taskStatus == TaskStatus.RanToCompletion)
			{
				Dispose();
				Disconnected(ConnectionDropReason.Unexpected);
			}
		}

		private void OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.Data))
				return;

			// stdout and stderr lines arrive on their own threads and append to one file.
			lock (_logLock)
				File.AppendAllText("log.txt", e.Data + "\n");
			// Receives both stdout and stderr. Only the first match acts: certificate verify
			// failure, then tunnel adapter opened (treated as connected), then open or login
			// failure. Any other line is only logged.
			if (e.Data.Contains("verify failed"))
			{
				ErrorOccurred(e.Data);
			}
			else if (e.Data.Contains("Using TAP-Windows") || e.Data.Contains("Using Wintun"))
			{
				Connected();
			}
			else if (e.Data.Contains("Failed to open") || e.Data.Contains("Login failed"))
			{
				ErrorOccurred(e.Data);
			}
		}

		public override async Task DisconnectAsync(ConnectionDropReason connectionDropReason)
		{
			Progress = ConnectionProgress.Disconnecting;

			Dispose();

			// Give some delay for disconnecting vpn
			await Task.Delay(3000);

			Disconnected(connectionDropReason);
		}

		private void ErrorOccurred(string errorMessage)
		{
			Dispose();

			Canceled(CancelReason.ErrorOccurred, errorMessage);
		}

		public override async Task CancelAsync(CancelReason cancelReason)
		{
			CancellationTS.Cancel();

			Progress = ConnectionProgress.Canceling;

			Dispose();

			// Give some delay for disconnecting vpn
			await Task.Delay(3000);

			Canceled(cancelReason);
		}

		public override Task ForceDisconnectAsync()
		{
			var processes = Process.GetProcesses().Where(x => x.ProcessName == _processName);

			if (processes != null && processes.Any()) processes.ForEach(proc => proc.TryKill());

			Dispose();

			return Task.CompletedTask;
		}

		/// <summary>
		/// Detaches Exited before the kill so ProcessExited does not report this stop, and nulls
		/// the field so later calls do nothing.
		/// </summary>
		public void Dispose()
		{
			if (_openConnectProcess != null)
			{
				_openConnectProcess.Exited -= ProcessExited;
				_openConnectProcess.Refresh();

				if (!_openConnectProcess.HasExited)
					_openConnectProcess.TryKill();

				_openConnectProcess.Dispose();
				_openConnectProcess = null;
			}
		}
	}
}
