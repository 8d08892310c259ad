/*
 * Shows a live connection: how long it has lasted, and per-second upload and download graphs fed
 * from the network adapter's IPv4 byte counters. A one-second dispatcher timer drives everything.
 * Each tick refreshes the duration and either samples the counters or, while the adapter is being
 * waited for, adds a zero point. When the connection service reports Disconnecting, the timer and
 * any pending network wait are cancelled. The instance survives being unloaded while connected, so
 * the menu can slide back to it, and is disposed only once the service reports Disconnected.
 */
using CalmeRel.Libraries.Services;
using CalmeRel.Models;
using CalmeRel.Models.ViewModels;
using CalmeRel.Utils;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.Pages;

/// <summary>
/// Interaction logic for ConnectedPage.xaml
/// </summary>
public partial class ConnectedPage : UserControl, INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Backs the bound CanDisconnect flag, which becomes false once disconnection has started.
    /// </summary>
    private bool _canDisconnect = true;

    private double _downloadBytes;
    private double _uploadBytes;

    /// <summary>
    /// Cancels the five-second delay inside WaitForNetworkAsync; it is cancelled once and never
    /// recreated, so later waits end on their first delay.
    /// </summary>
    private CancellationTokenSource _networkCTS;
    private NetworkInterface _networkInterface;

    private readonly DateTime _connectionTime;
    private DispatcherTimer? _timer;
    private readonly IConnectionService _connectionService;
    private readonly IClientService _clientService;

    public ObservableCollection<ConnectionInfo> UploadPoints { get; set; }
    public ObservableCollection<ConnectionInfo> DownloadPoints { get; set; }

    /// <summary>
    /// Raw counter readings from the previous and current tick; the previous values stay null until
    /// the first sample.
    /// </summary>
    private double? _previousReceivedBytes { get; set; }
    private double? _previousSentBytes { get; set; }
    private double _receivedBytes { get; set; }
    private double _sentBytes { get; set; }
    public DataSize DownloadSize => (DataSize)DownloadBytes;
    public DataSize UploadSize => (DataSize)UploadBytes;

    /// <summary>
    /// True while WaitForNetworkAsync is polling; ticks then add zero points instead of starting a
    /// second wait.
    /// </summary>
    bool _isCheckingNetwork;
    public bool CanDisconnect
    {
        get
        {
            return _canDisconnect;
        }
        private set
        {
            _canDisconnect = value;
            RaisePropertyChanged();
        }
    }

    public double DownloadBytes
    {
        get
        {
            return _downloadBytes;
        }
        private set
        {
            _downloadBytes = value;
            // Raises the change for the formatted DownloadSize, which is what the view binds to,
            // rather than for DownloadBytes itself.
            RaisePropertyChanged(nameof(DownloadSize));
        }
    }

    public double UploadBytes
    {
        get
        {
            return _uploadBytes;
        }
        private set
        {
            _uploadBytes = value;
            RaisePropertyChanged(nameof(UploadSize));
        }
    }

    public DurationViewModel Duration { get; set; }
    public string ServiceName { get; set; }
    public string CountryCode { get; set; }

    public ConnectedPage()
    {
        _connectionService = App.ServiceProvider.GetService<IConnectionService>()!;
        _clientService = App.ServiceProvider.GetService<IClientService>()!;
        _connectionService.OnProgressChanged += ConnectionService_OnProgressChanged;

        ServiceName = _connectionService.Service.Info.DisplayName;
        CountryCode = _connectionService.Server.CountryCode;

        _networkCTS = new CancellationTokenSource();

        _connectionTime = DateTime.Now;
        UploadPoints = new ObservableCollection<ConnectionInfo>();
        DownloadPoints = new ObservableCollection<ConnectionInfo>();
        // Seeds both graphs with 20 zero points; AddDataPoint keeps that count fixed.
        AddFakeDataPoints();

        Duration = new DurationViewModel(TimeSpan.FromSeconds(0));
        // DataBind priority lets each tick run alongside binding updates on the UI thread; ticks
        // come once per second, so the byte deltas are per-second rates.
        _timer = new DispatcherTimer(DispatcherPriority.DataBind)
        {
            Interval = TimeSpan.FromSeconds(1),
        };
        _timer.Tick += Timer_Tick;
        _timer.Start();

        InitializeComponent();
        DataContext = this;
    }

    private void ConnectionService_OnProgressChanged(ConnectionProgress progress)
    {
        if (progress == ConnectionProgress.Disconnecting)
        {
            // Progress events may come from another thread, so the UI-bound flag and timer are
            // changed through the dispatcher.
            Dispatcher.BeginInvoke(() =>
            {
                CanDisconnect = false;
                CancelNetworkCheck();
            }, DispatcherPriority.Render);
        }
    }

    /// <summary>
    /// Polls every 5 seconds until the adapter is found and Up, or the token is cancelled. It uses
    /// the adapter named by the service's description, or the default one when the service names
    /// none.
    /// </summary>
    private async Task WaitForNetworkAsync()
    {
        _isCheckingNetwork = true;
        while (_isCheckingNetwork)
        {
            var serviceNicDescription = _connectionService.Service.NetworkAdapterDescription;
            if (serviceNicDescription == null)
                _networkInterface = NicHelper.GetDefaultNetwork();
            else
                _networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nic => nic.Description == serviceNicDescription);

            if (_networkInterface is not null and { OperationalStatus: OperationalStatus.Up })
            {
                break;
            }
            try
            {
                await Task.Delay(5000, _networkCTS.Token);
            }
            catch (TaskCanceledException)
            {
                break;
            }
        }
        // Reached on success or on cancellation, so later ticks go back to sampling statistics.
        _isCheckingNetwork = false;
    }

    /// <summary>
    /// Can be called more than once: the timer is detached and set to null, and the token is
    /// cancelled only if it has not been already. Both the Disconnecting handler and Dispose call
    /// it.
    /// </summary>
    private void CancelNetworkCheck()
    {
        _isCheckingNetwork = false;

        if (_timer is not null)
        {
            _timer.Stop();
            _timer.IsEnabled = false;
            _timer.Tick -= Timer_Tick;
            _timer = null;
        }

        if (_networkCTS is not null)
            if (!_networkCTS.IsCancellationRequested)
                _networkCTS.Cancel();
    }

    private bool IsNetworkOperational()
    {
        // Reading statistics can throw if the adapter goes away; any exception counts as not
        // operational.
        if (_networkInterface is not null and { OperationalStatus: OperationalStatus.Up })
        {
            try
            {
                var stats = _networkInterface.GetIPv4Statistics();
                if (stats != null && _networkInterface.OperationalStatus == OperationalStatus.Up)
                    return true;
            }
            catch { }
        }

        return false;
    }

    private void Timer_Tick(object? sender, EventArgs e)
    {
        var duration = DateTime.Now - _connectionTime;
        Duration.Update(duration);
        RaisePropertyChanged(nameof(Duration));

        if (!_isCheckingNetwork)
        {
            GetNetworkStatistics();
        }
        else
        {
            AddDataPoint(0, 0);
        }
    }

    /// <summary>
    /// Async void because the timer calls it; while it awaits the network wait, the flag set in
    /// WaitForNetworkAsync makes other ticks add zero points.
    /// </summary>
    private async void GetNetworkStatistics()
    {
        if (!IsNetworkOperational())
        {

            await WaitForNetworkAsync();
        }

        if (_networkInterface is null)
            return;

        var networkStats = _networkInterface.GetIPv4Statistics();

        // The first sample uses the current reading as its own baseline, so the first point is 0.
        // Later, the previous reading becomes the baseline. Example: counter 1000 on the first
        // tick gives 0; counter 1500 on the next gives 1500 − 1000 = 500 bytes uploaded.
        if (_previousSentBytes is null && _previousReceivedBytes is null)
        {
            _previousSentBytes = networkStats.BytesSent;
            _previousReceivedBytes = networkStats.BytesReceived;
        }
        else
        {
            _previousSentBytes = _sentBytes;
            _previousReceivedBytes = _receivedBytes;
        }
        _sentBytes = networkStats.BytesSent;
        _receivedBytes = networkStats.BytesReceived;

        UploadBytes = _sentBytes - _previousSentBytes!.Value;
        DownloadBytes = _receivedBytes - _previousReceivedBytes!.Value;

        AddDataPoint(UploadBytes, DownloadBytes);
    }

    private void AddFakeDataPoints()
    {
        for (int i = 0; i < 20; i++)
        {
            UploadPoints.Add(new ConnectionInfo()
            {
                Category = "Upload",
                Value = 0
            });

            DownloadPoints.Add(new ConnectionInfo()
            {
                Category = "Download",
                Value = 0
            });
        }
    }

    private void AddDataPoint(double uploadBytes, double downloadBytes)
    {
        UploadPoints.Add(new ConnectionInfo()
        {
            Category = "Upload",
            Value = uploadBytes
        });

        DownloadPoints.Add(new ConnectionInfo()
        {
            Category = "Download",
            Value = downloadBytes
        });

        // Removing the oldest point after each add keeps a sliding window of 20 samples.
        DownloadPoints.RemoveAt(0);
        UploadPoints.RemoveAt(0);
    }

    #region Events
    public event PropertyChangedEventHandler? PropertyChanged;
    public void RaisePropertyChanged([CallerMemberName] string callerName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
    }

    private async void BtnDisconnect_Click(object sender, RoutedEventArgs e)
    {
        // Dims the button at once as feedback; CanDisconnect turns false only when the service
        // later reports Disconnecting.
        BtnDisconnect.Opacity = 0.3;
        await _connectionService.DisconnectAsync(ConnectionDropReason.UserAction);
    }

    public void Dispose()
    {
        UploadPoints.Clear();
        DownloadPoints.Clear();

        _connectionService.OnProgressChanged -= ConnectionService_OnProgressChanged;

        CancelNetworkCheck();
        DataContext = null;
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        // Unloading also happens when sliding to the menu; disposing only when disconnected keeps
        // this instance usable when the menu slides back to it.
        if (_connectionService.Progress == ConnectionProgress.Disconnected)
        {
            Dispose();
        }
    }
    private async void BtnMenu_Click(object sender, RoutedEventArgs e)
    {
        MainWindow.HideCloseButton();
        // Passes this instance so the menu's Back button can return to the same running page.
        await MainWindow.SlideViewAsync(new MenuPage(this), false);
    }

    #endregion
}
