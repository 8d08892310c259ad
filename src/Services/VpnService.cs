/*
 * Dials an IKEv2 connection through Windows RAS using DotRas. RunConnection writes a phonebook
 * file from a stored profile and fills the CalmeRel entry with the server, security options, fixed
 * DNS servers and credentials. It then starts an asynchronous dial and attaches a watcher to the
 * returned handle. Dialer_DialCompleted reports failures, and the watcher reports connect and
 * drop. Dispose releases the phonebook, dialer and watcher, while HangUpConnection ends the live
 * connection itself.
 */
using DotRas;
using CalmeRel.Models;
using static CalmeRel.Models.VPN;
using CalmeRel.Properties;

using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using CalmeRel.Libraries;

namespace CalmeRel.Services
{
	public class VpnService : Service<Server>, IDisposable
	{
		private RasDialer _dialer { get; set; }
		private RasPhoneBook _phonebook { get; set; }
		private RasHandle _handle { get; set; }
		private RasConnectionWatcher _connectionWatcher { get; set; }

		//settings
		public override bool SupportsCancellation { get => true; }

		//dirs
		private string _serviceRootDir => Config.ServicesDirectory + "\\VPN";
		private string _phonebookFile => _serviceRootDir + "\\Dotras.conf";


		public VpnService()
		{

		}

		// members

		public override long Id { get => 3; }

		public override ServiceNames Name { get => ServiceNames.VPN; }

		public override async Task<bool> ConnectAsync()
		{
			await InitializeAsync();

			RunConnection();

			await WaitForConnectionAsync();

			return true;
		}

		private async void RunConnection()
		{
			try
			{
				if (!Directory.Exists(_serviceRootDir)) Directory.CreateDirectory(_serviceRootDir);

				// Takes the first VPN device whose name contains ikev2 in any case. If none exists
				// the entry gets a null device.
				var device = RasDevice.GetDevices()
										  .Where(device => device.DeviceType == RasDeviceType.Vpn)
										  .Where(device => device.Name.ToLower().Contains("ikev2"))
										  .FirstOrDefault();

				using (StreamWriter outputFile = new StreamWriter(_phonebookFile))
				{
					await outputFile.WriteAsync(Settings.Default.IKEv2_Profile);
					outputFile.Flush();
				}
				_phonebook = new RasPhoneBook();
				_phonebook.EnableFileWatcher = true;
				_phonebook.Open(_phonebookFile);
				// The entry name must match the one inside the written profile. If it is missing,
				// an exception is thrown and reported through ErrorOccurred.
				var entry = _phonebook.Entries.Where(e => e.Name == "CalmeRel").FirstOrDefault();

				if (entry == null)
					throw new Exception("VPN entry not found.");

				entry.PhoneNumber = ConnectionServer.Address;
				entry.Device = device;
				entry.VpnStrategy = RasVpnStrategy.IkeV2Only;
				entry.Options.ReconnectIfDropped = true;
				entry.EncryptionType = RasEncryptionType.RequireMax;
				entry.Options.UseLogOnCredentials = false;
				entry.Options.Internet = true;
				entry.Options.CacheCredentials = false;
				entry.Options.DoNotUseRasCredentials = true;
				entry.IPAddress = IPAddress.Any;
				entry.DnsAddress = IPAddress.Parse("8.8.8.8");
				entry.DnsAddressAlt = IPAddress.Parse("8.8.4.4");
				entry.Update();

				entry.UpdateCredentials(new NetworkCredential(_username, _password));

				_dialer = new RasDialer();
				_dialer.DialCompleted += Dialer_DialCompleted;
				_dialer.EntryName = entry.Name;
				_dialer.Credentials = new NetworkCredential(_username, _password);
				_dialer.AllowUseStoredCredentials = false;
				_dialer.AutoUpdateCredentials = RasUpdateCredential.User;
				_dialer.PhoneBookPath = _phonebook.Path;
				_dialer.Timeout = (int)TimeSpan.FromSeconds(60).TotalMilliseconds;

				// DialAsync returns a connection handle, and the watcher then raises Connected and
				// Disconnected for that connection.
				_handle = _dialer.DialAsync();

				_connectionWatcher = new RasConnectionWatcher();
				_connectionWatcher.Connected += ConnectionWatcher_Connected;
				_connectionWatcher.Disconnected += ConnectionWatcher_Disconnected;
				_connectionWatcher.EnableRaisingEvents = true;
				_connectionWatcher.Handle = _handle;
			}
			catch (Exception ex)
			{
				ErrorOccurred(ex.Message);
			}
		}

		private void ConnectionWatcher_Disconnected(object sender, RasConnectionEventArgs e)
		{
			Disconnected(ConnectionDropReason.Unexpected);
		}

		private void ConnectionWatcher_Connected(object sender, RasConnectionEventArgs e)
		{
			Connected();
		}

		/// <summary>
		/// Any unsuccessful dial first releases the dialer resources. Cases are tested in order:
		/// timeout, dial error, cancellation, then any other failure. RAS error code 1231 gets a
		/// message about having no network. A successful dial does nothing here; connecting is
		/// reported by the watcher.
		/// </summary>
		private void Dialer_DialCompleted(object sender, DialCompletedEventArgs e)
		{
			if (!e.Connected)
				Dispose();

			if (e.TimedOut)
			{
				ErrorOccurred("Operation timed out.");
			}
			else if (e.Error != null)
			{
				var ex = e.Error as RasDialException;
				if (ex != null && ex.ErrorCode == 1231)
					ErrorOccurred("Couldn't find an active network interface, Please make sure you are connected to the internet and then try again.");
				else
					ErrorOccurred(e.Error.Message);
			}
			else if (e.Cancelled)
			{
				Dispose();
				Canceled(CancelReason.Unexpected);
			}
			else if (!e.Connected && !e.Cancelled)
			{
				ErrorOccurred("Unknown error occurred.");
			}
		}

		public override async Task DisconnectAsync(ConnectionDropReason connectionDropReason)
		{
			// The watcher is released before the hang-up so the deliberate drop is not reported as
			// an unexpected Disconnected.
			DisposeConnectionWatcher();

			HangUpConnection();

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

			// A dial still in progress is cancelled before the dialer is disposed.
			if (_dialer != null && _dialer.IsBusy) _dialer.DialAsyncCancel();

			Dispose();

			// Give some delay for disconnecting vpn
			await Task.Delay(3000);

			Canceled(cancelReason);
		}

		public override Task ForceDisconnectAsync()
		{
			HangUpConnection();

			Dispose();

			return Task.CompletedTask;
		}

		/// <summary>
		/// Hangs up every active connection using the CalmeRel entry, not only the one this
		/// instance dialed.
		/// </summary>
		private void HangUpConnection()
		{
			var activeConnections = RasConnection.GetActiveConnections().Where(x => x.EntryName == "CalmeRel");

			if (activeConnections != null && activeConnections.Any()) activeConnections.ForEach(x => x.HangUp());
		}

		/// <summary>
		/// Each resource is released and its field nulled, so repeated calls skip what is already
		/// gone.
		/// </summary>
		public void Dispose()
		{
			if (_phonebook != null)
			{
				_phonebook.Dispose();
				_phonebook = null;
			}

			if (_dialer != null)
			{
				_dialer.DialCompleted -= Dialer_DialCompleted;

				if (_dialer.IsBusy) _dialer.DialAsyncCancel();

				_dialer.Dispose();

				_dialer = null;
			}

			DisposeConnectionWatcher();
		}

		/// <summary>
		/// Unsubscribes, clears the handle and turns off events before disposing, so no handler
		/// runs on a disposed watcher.
		/// </summary>
		private void DisposeConnectionWatcher()
        {
			if (_connectionWatcher != null)
			{
				_connectionWatcher.Connected -= ConnectionWatcher_Connected;
				_connectionWatcher.Disconnected -= ConnectionWatcher_Disconnected;
				_connectionWatcher.Handle = null;
				_connectionWatcher.EnableRaisingEvents = false;
				_connectionWatcher.Dispose();
				_connectionWatcher = null;
			}
		}
	}
}
