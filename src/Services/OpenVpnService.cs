/*
 * Runs the openvpn executable with a server profile written to a temporary file, answers its
 * username and password prompts over stdin, and parses its timestamped log lines to finish or fail
 * the connection. ConnectAsync kills leftover openvpn processes, writes the profile and starts the
 * process with a ProcessIoManager reading both streams. It deletes the profile two seconds later
 * and then awaits WaitForConnectionAsync. The outcome goes through ConnectionTCS: ServiceConnected
 * sets a result, ErrorOccurred sets an exception, and an exit before connecting sets it canceled.
 */
using CalmeRel.Libraries;
using CalmeRel.Libraries.Wrappers;
using CalmeRel.Models;
using static CalmeRel.Models.OpenVPN;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CalmeRel.Services
{
	public class OpenVpnService : Service<Server>
	{
		private Process _process;
		private string _profileTempFileName;
		private ProcessIoManager _processIoManager;

		private List<string> _logs;

		//settings
		public override bool SupportsKillSwitch { get => true; }
		public override bool SupportsCancellation { get => true; }

		//process
		private static string _serviceRootDir = Config.ServicesDirectory + "\\OpenVPN";
		private static string _processName = "openvpn";
		private static string _serviceFileName = _serviceRootDir + "\\" + _processName + ".exe";
		/// <summary>
		/// Matches a log line that starts with weekday, month abbreviation, two-digit day, H:MM:SS
		/// time and four-digit year, then an optional colon. Message captures the remaining text.
		/// Lines without this prefix are not checked for status.
		/// </summary>
		private Regex _logRegex = new Regex("^(?<DayOfWeek>Sat|Sun|Mon|Tue|Wed|Thu|Fri)" +
								 "\\s(?<Month>Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)" +
							     "\\s(?<Day>0[1-9]|[12][0-9]|3[01])\\s(?<Time>(?<Hour>[0-1]?[0-9]|2[0-3]):(?<Minute>[0-5][0-9])" +
								 ":(?<Second>[0-5][0-9]))\\s(?<Year>\\d{4})\\s:?\\s?(?<Message>.*)$");

		public OpenVpnService()
		{
		}

		// members

		public override long Id { get => 1; }

		public override ServiceNames Name { get => ServiceNames.OpenVPN; }

		public override async Task<bool> ConnectAsync()
		{
			await InitializeAsync();

			_logs = new List<string>();

			KillRunningProcesses();
			await CreateProfileAsync();

			_process = CreateProcess();
			_process.Exited += OpenVpnProcess_Exited;
			_process.Start();

			_processIoManager = new ProcessIoManager(_process);
			_processIoManager.StderrTextRead += ProcessIoManager_TextRead;
			_processIoManager.StdoutTextRead += ProcessIoManager_TextRead;
			_processIoManager.StartProcessOutputRead();

			// The profile file is removed two seconds after start, so openvpn has to have read it
			// by then.
			await Task.Delay(2000);
			DeleteProfile();

			await WaitForConnectionAsync();

			return true;
		}

		public override async Task DisconnectAsync(ConnectionDropReason connectionDropReason)
        {
			Dispose();

			await Task.Delay(3000);

			Disconnected(connectionDropReason);
		}

		/// <summary>
		/// Matches the exact process name, while KillRunningProcesses lowercases it and catches
		/// failures per process.
		/// </summary>
		private void KillProcesses()
		{
			var processes = Process.GetProcesses().Where(x => x.ProcessName == _processName);

			try
			{
				if (processes is null) return;

				processes.ForEach(x => x.TryKill());
			}
			catch { }
		}

		/// <summary>
		/// Stops output reading and detaches Exited before killing, so this stop is not reported by
		/// OpenVpnProcess_Exited. It then kills any other openvpn process as well.
		/// </summary>
		private void Dispose()
		{
			if (_logs != null && _logs.Any()) _logs.Clear();

			if (_processIoManager != null)
			{
				_processIoManager.StderrTextRead -= ProcessIoManager_TextRead;
				_processIoManager.StdoutTextRead -= ProcessIoManager_TextRead;

				try
				{
					_processIoManager.StopMonitoringProcessOutput();
				} catch { }

				_processIoManager = null;
			}

			if (_process != null)
			{
				_process.Exited -= OpenVpnProcess_Exited;
				if (!_process.HasExited)
				{
					try
					{
						_process.Kill();
					} catch { }
				}
				_process.Dispose();
				_process = null;
			}

			KillRunningProcesses();
		}

		/// <summary>
		/// Stops reading output before completing the connection task. Later log lines are
		/// therefore never parsed, and ErrorOccurred cannot try to set the already completed task
		/// from them. Process exit is still watched and reported as a drop.
		/// </summary>
		private void ServiceConnected()
		{
			if (_processIoManager != null)
			{
				_processIoManager.StderrTextRead -= ProcessIoManager_TextRead;
				_processIoManager.StdoutTextRead -= ProcessIoManager_TextRead;

				try
				{
					_processIoManager.StopMonitoringProcessOutput();
				} catch { }

				_processIoManager = null;
			}
			ConnectionTCS.SetResult(true);
			Connected();
		}

		/// <summary>
		/// Pending task: the process died while connecting, so the task is canceled and a cancel
		/// reported. Completed task: it died after connecting and is reported as a drop. A faulted
		/// task is ignored.
		/// </summary>
		private void OpenVpnProcess_Exited(object sender, EventArgs e)
		{
			TaskStatus taskStatus = ConnectionTCS.Task.Status;

			if (taskStatus == TaskStatus.WaitingForActivation)
			{
				Dispose();
				ConnectionTCS.SetCanceled();
				Canceled(CancelReason.Unexpected);
			}
			else if (taskStatus == TaskStatus.RanToCompletion)
			{
				Dispose();
				Disconnected(ConnectionDropReason.Unexpected);
			}
		}

		private void ProcessIoManager_TextRead(string log)
		{
			Console.WriteLine(log);
			if (log is null || log.Trim() == string.Empty)
				return;

			//answering prompts

			if (log.Contains("Enter Auth Username:"))
			{
				_processIoManager.WriteStdin(_username);
			}
			else if (log.Contains("Enter Auth Password:"))
			{
				_processIoManager.WriteStdin(_password);
			}

			Match match = _logRegex.Match(log);

			if (!match.Success)
				return;

			var message = match.Groups["Message"].Value.Trim();

			if (message.Contains("AUTH_FAILED"))
			{
				ErrorOccurred("Authentication failed");
			}
			else if (message == "error")
            {
				ErrorOccurred(message);
			}
			else if (message.Contains("Initialization Sequence Completed With Errors"))
            {
				ErrorOccurred("Initialization Sequence Completed With Errors(see http://openvpn.net/faq.html#dhcpclientserv)");
			}
			else if (message.Contains("Exiting due to fatal error"))
            {
				ErrorOccurred("OpenVPN process has been exited due to fatal error");
			}
			else if (message.Contains("Could not determine IPv4/IPv6 protocol"))
            {
				ErrorOccurred(message);
			}
			else if (message.Contains("All TAP-Windows adapters on this system are currently in use."))
			{
				ErrorOccurred(message);
			}
			else if (message.Contains("Initialization Sequence Completed"))
			{
				ServiceConnected();
			}
		}

		/// <summary>
		/// Faults the connection task with a ConnectionErrorException carrying the message.
		/// Progress is set to Canceled directly, without calling Canceled.
		/// </summary>
		private void ErrorOccurred(string errorMessage)
        {
			Dispose();

			ConnectionTCS.SetException(new ConnectionErrorException(errorMessage));
			
			Progress = ConnectionProgress.Canceled;
		}

		private Process CreateProcess()
		{
			var arguments = "--config \"" + _profileTempFileName + "\"";

			//add special param
			arguments += " --block-outside-dns";

			var startInfo = new ProcessStartInfo
			{
				FileName = _serviceFileName,
				Arguments = arguments,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				CreateNoWindow = true,
				WindowStyle = ProcessWindowStyle.Hidden
			};

			return new Process
			{
				StartInfo = startInfo,

				EnableRaisingEvents = true
			};
		}

		public override async Task CancelAsync(CancelReason cancelReason)
		{
			Progress = ConnectionProgress.Canceling;

			Dispose();
			KillProcesses();

			CancellationTS.Cancel();

			await Task.Delay(3000);

			Canceled(cancelReason);
		}

		public override Task ForceDisconnectAsync()
        {
			Dispose();
			KillProcesses();

			return Task.CompletedTask;
        }

		/// <summary>
		/// Uses a fresh GUID file name with the .ovpn extension in the temp directory. The UDP
		/// profile is preferred, and the TCP profile is used only when the UDP one is empty.
		/// </summary>
		private async Task CreateProfileAsync()
		{
			string tempDirectory = Path.GetTempPath();
			string fileName = Path.ChangeExtension(Guid.NewGuid().ToString(), "ovpn");
			_profileTempFileName = Path.Combine(tempDirectory, fileName);

			// store the profile
			var profile = ConnectionServer.UdpProfile.IsNullOrEmpty() ? ConnectionServer.TcpProfile : ConnectionServer.UdpProfile;
			using (StreamWriter outputFile = new StreamWriter(_profileTempFileName))
			{
				await outputFile.WriteAsync(profile);
				outputFile.Flush();
			}
		}

		private void DeleteProfile()
		{
			if (_profileTempFileName != null)
			{
				if (File.Exists(_profileTempFileName))
				{
					try
					{
						File.Delete(_profileTempFileName);
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Compares lowercased process names. Each kill has its own catch, so one failure does not
		/// stop the rest.
		/// </summary>
		private void KillRunningProcesses()
		{
			var processes = Process.GetProcesses().Where(x => x.ProcessName.ToLower() == _processName);

			foreach (var proc in processes)
			{
				try
				{
					proc.Kill();
				}
				catch { }
			}
		}
	}
}
