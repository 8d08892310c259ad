/*
 * Hosts the app's single navigation area and swaps its page with fade or slide transitions in
 * response to events from the injected connection, client and software-update services. The
 * constructor subscribes the event handlers and publishes the window through the static Instance,
 * which the static navigation and close-button helpers dereference, so they work only after
 * construction. Handlers that may run off the UI thread marshal onto the Dispatcher before
 * touching controls. Closing normally hides the window to the system tray; only ExitAsync, after
 * tearing down the client and any busy connection, sets the flag that lets Close really end it.
 */
using CalmeRel.Controls;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Libraries.Services;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using CalmeRel.Services;
using CalmeRel.Views;
using CalmeRel.Views.Pages;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TransitionEffects;

namespace CalmeRel
{
    public partial class MainWindow : Window
    {
        private readonly IConnectionService _connectionService;
        private readonly IServerRepository _serverRepository;
        private readonly ILanguageManagerService _languageManagerService;
        private readonly IClientService _clientService;
        private readonly ISoftwareUpdateService _softwareUpdateService;
        private NotifyIconEx _notifyIcon;
        /// <summary>
        /// Reflection handle to a private static field of SystemParameters, shared by every
        /// instance; it is null when the field is not found, and the alignment override is then
        /// skipped.
        /// </summary>
        private static FieldInfo _menuDropAlignmentField;

        /// <summary>
        /// Assigned in the constructor before InitializeComponent; FadeView, SlideViewAsync and the
        /// close-button helpers all read it without a null check.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        /// <summary>
        /// Window_Closing cancels the close unless this is true or App.IsRestarting is set; only
        /// ExitAsync sets it.
        /// </summary>
        private bool _exitRequested = false;

        public MainWindow(IConnectionService connectionService, IServerRepository serverRepository, ILanguageManagerService languageManagerService, IClientService clientService, ISoftwareUpdateService softwareUpdateService)
        {
            // The field lookup must come before EnsureStandardPopupAlignment, which reads it.
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);

            // Applies the override now and again on every SystemParameters static property change,
            // since the system can flip the right-aligned menu setting back while the app runs.
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;

            _connectionService = connectionService;
            _serverRepository = serverRepository;
            _softwareUpdateService = softwareUpdateService;
            _softwareUpdateService.OnSoftwareUpdateAvailable += SoftwareUpdateService_OnSoftwareUpdateAvailable;

            _languageManagerService = languageManagerService;
            _languageManagerService.Initialize();

            _clientService = clientService;
            _clientService.OnFlashMessageReceived += ClientService_OnFlashMessageReceived;
            _clientService.OnLoggedOut += ClientService_OnLoggedOut;
            _clientService.OnLoggedIn += ClientService_OnLoggedIn;

            _connectionService.OnCanceled += ConnectionService_OnCanceled;

            // Set before InitializeComponent and CreateNotifyIcon so anything they trigger can
            // already reach Instance.
            Instance = this;

            InitializeComponent();
            // Runs after InitializeComponent because it looks up the TrayMenu resource with
            // FindResource.
            CreateNotifyIcon();

            // Resolved from App.ServiceProvider rather than through the constructor parameters.
            IThemeManagerService themeManagerService = App.ServiceProvider.GetService<IThemeManagerService>();
            themeManagerService.Initialize();
        }

        /// <summary>
        /// Shows the update dialog only while the connection is Idle and an available update has
        /// not yet been shown; when the event arrives during a busy connection, the Disconnected
        /// branch of ConnectionService_OnProgressChanged shows it later instead.
        /// </summary>
        private async void SoftwareUpdateService_OnSoftwareUpdateAvailable(SoftwareUpdate softwareUpdate)
        {
            bool shouldShowUpdate = _connectionService.State == ConnectionStates.Idle
                                    && _softwareUpdateService.SoftwareUpdate != null
                                    && _softwareUpdateService.SoftwareUpdate.IsUpdateAvailable
                                    && !_softwareUpdateService.UpdateAlreadyShown;
            if (!shouldShowUpdate)
                return;

            // Marked as shown before dispatching, so a second event arriving meanwhile returns
            // early instead of opening a second dialog.
            _softwareUpdateService.UpdateAlreadyShown = true;
            await Dispatcher.BeginInvoke(async () =>
            {
                SoftwareUpdateDialogResult softwareUpdateDialogResult = SoftwareUpdateDialogResult.NotSet;
                // Repeats while the result is NotSet or ErrorOccurred: Retry has no action, leaves
                // ErrorOccurred and reopens the update dialog, while Cancel sets Canceled and ends
                // the loop.
                while (softwareUpdateDialogResult == SoftwareUpdateDialogResult.NotSet
                       || softwareUpdateDialogResult == SoftwareUpdateDialogResult.ErrorOccurred)
                {
                    SoftwareUpdateModalDialog softwareUpdateDialog = new SoftwareUpdateModalDialog(_softwareUpdateService.SoftwareUpdate);
                    await softwareUpdateDialog.ShowDialogAsync();

                    softwareUpdateDialogResult = softwareUpdateDialog.DialogResult;
                    if (softwareUpdateDialogResult == SoftwareUpdateDialogResult.ErrorOccurred)
                    {
                        WarningModalDialog errorDialog = new WarningModalDialog(DialogTypes.ServerError, "Error", "An error occurred while downloading the update, Please make sure that you have an active internet connection and try again.");
                        errorDialog.AddButton(DialogButtonTypes.Primary, "Retry");
                        // For a forced update, the only way out of the retry loop is Exit, which
                        // disables the window and runs ExitAsync.
                        if (_softwareUpdateService.SoftwareUpdate.IsForceUpdate)
                            errorDialog.AddButton(DialogButtonTypes.Secondary, "Exit", async () =>
                            {
                                this.Disable();
                                await ExitAsync();
                            });
                        else
                            errorDialog.AddButton(DialogButtonTypes.Secondary, "Cancel", () => { softwareUpdateDialogResult = SoftwareUpdateDialogResult.Canceled; });

                        await errorDialog.ShowDialogAsync(hideLastDialog: false);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Static because it is attached to a static event; any static property change triggers a
        /// recheck, which is cheap since the field is written only when needed.
        /// </summary>
        private static void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EnsureStandardPopupAlignment();
        }

        private static void EnsureStandardPopupAlignment()
        {
            // Writes false only when menus are currently right-aligned and the private field was
            // found, so popups drop left-aligned regardless of the system handedness setting.
            if (SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
            {
                _menuDropAlignmentField.SetValue(null, false);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HWND exists only from OnSourceInitialized on, so this is the earliest point
            // where the window procedure hook can be added.
            if (PresentationSource.FromVisual(this) is HwndSource source)
            {
                source.AddHook(WndProc);
            }
        }

        private const int WM_DPICHANGED = 0x02E0; // Windows defined constant for DPI scaling changes

        /// <summary>
        /// Hooked into the window's message loop; every message other than WM_DPICHANGED leaves
        /// handled false and continues to WPF's normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DPICHANGED)
            {
                // Here `wParam` contains the new DPI X and Y values in low and high word respectively
                // Suppress the default handling by the window
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Each login adds one progress subscription and ClientService_OnLoggedOut removes one, so
        /// page changes driven by connection progress occur only while logged in.
        /// </summary>
        private void ClientService_OnLoggedIn()
        {
            _connectionService.OnProgressChanged += ConnectionService_OnProgressChanged;
        }

        /// <summary>
        /// ErrorOccurred and TimedOut lead to ConnectionFailedPage, with a timeout always showing
        /// the fixed message instead of errorMessage; every other reason returns to the shared
        /// HomePage.Instance.
        /// </summary>
        private async void ConnectionService_OnCanceled(CancelReason cancelReason, string errorMessage)
        {
            if (cancelReason == CancelReason.ErrorOccurred || cancelReason == CancelReason.TimedOut)
            {
                if (cancelReason == CancelReason.TimedOut)
                    errorMessage = "Connection timed out.";

                await Dispatcher.BeginInvoke(() =>
                {
                    FadeView(new ConnectionFailedPage(errorMessage));
                });
            }
            else
            {
                await Dispatcher.BeginInvoke(() =>
                {
                    FadeView(HomePage.Instance);
                });
            }
        }

        private async void ClientService_OnLoggedOut(Account account, LogoutReason logoutReason)
        {
            // Unsubscribes first so a late progress event cannot navigate away from the login page
            // shown below.
            _connectionService.OnProgressChanged -= ConnectionService_OnProgressChanged;

            HomePage.Instance.Dispose();

            await Dispatcher.BeginInvoke(async () =>
            {
                FadeView(new LoginPage());

                // Waits 500 ms of the 600 ms fade before opening a dialog; the dialog is parented
                // to Navigator.Content, which at this point is the LoginPage just assigned.
                await Task.Delay(500);
                // Only AccountExpired and MultiLoginExceeded show a dialog; any other logout
                // reason just shows the login page.
                if (logoutReason == LogoutReason.AccountExpired)
                {
                    UserExpiredModalDialog dialog = new UserExpiredModalDialog(0, (UserControl)Navigator.Content);
                    await dialog.ShowDialogAsync(true, false);
                }
                else if (logoutReason == LogoutReason.MultiLoginExceeded)
                {
                    WarningModalDialog dialog = new WarningModalDialog(DialogTypes.Warning, "MultiLoginExceededTitle", "MultiLoginExceededMessage");
                    await dialog.ShowDialogAsync(true, false);
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// The dispatch is not awaited. Connecting and Connected create a fresh page each time,
        /// Disconnected returns to HomePage.Instance, and any other progress value leaves the
        /// current page in place.
        /// </summary>
        private void ConnectionService_OnProgressChanged(ConnectionProgress connectionProgress)
        {
            Dispatcher.BeginInvoke(async () =>
            {
                if (connectionProgress == ConnectionProgress.Connecting)
                {
                    FadeView(new ConnectingPage());
                }
                else if (connectionProgress == ConnectionProgress.Connected)
                {
                    FadeView(new ConnectedPage());
                }
                else if (connectionProgress == ConnectionProgress.Disconnected)
                {
                    FadeView(HomePage.Instance);

                    // Same dialog loop as SoftwareUpdateService_OnSoftwareUpdateAvailable, without
                    // the Idle check, because the connection has just ended; the shared
                    // UpdateAlreadyShown flag keeps the two paths from both showing it.
                    if (_softwareUpdateService.SoftwareUpdate != null && _softwareUpdateService.SoftwareUpdate.IsUpdateAvailable && !_softwareUpdateService.UpdateAlreadyShown)
                    {
                        _softwareUpdateService.UpdateAlreadyShown = true;
                        SoftwareUpdateDialogResult softwareUpdateDialogResult = SoftwareUpdateDialogResult.NotSet;
                        while (softwareUpdateDialogResult == SoftwareUpdateDialogResult.NotSet || softwareUpdateDialogResult == SoftwareUpdateDialogResult.ErrorOccurred)
                        {
                            SoftwareUpdateModalDialog softwareUpdateDialog = new SoftwareUpdateModalDialog(_softwareUpdateService.SoftwareUpdate);
                            await softwareUpdateDialog.ShowDialogAsync();

                            softwareUpdateDialogResult = softwareUpdateDialog.DialogResult;
                            if (softwareUpdateDialogResult == SoftwareUpdateDialogResult.ErrorOccurred)
                            {
                                WarningModalDialog errorDialog = new WarningModalDialog(DialogTypes.ServerError, "Error", "An error occurred while downloading the update, Please make sure that you have an active internet connection and try again.");
                                errorDialog.AddButton(DialogButtonTypes.Primary, "Retry");
                                if (_softwareUpdateService.SoftwareUpdate.IsForceUpdate)
                                    errorDialog.AddButton(DialogButtonTypes.Secondary, "Exit", async () =>
                                    {
                                        this.Disable();
                                        await ExitAsync();
                                    });
                                else
                                    errorDialog.AddButton(DialogButtonTypes.Secondary, "Cancel", () => { softwareUpdateDialogResult = SoftwareUpdateDialogResult.Canceled; });

                                await errorDialog.ShowDialogAsync(hideLastDialog: false);
                            }
                        }
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        private async void ClientService_OnFlashMessageReceived(Message message)
        {
            await Dispatcher.BeginInvoke(async () =>
            {
                WarningModalDialog messageDialog = new WarningModalDialog(DialogTypes.FlashMessage, "PrivateMessage", message.Text);

                // With a URL, the dialog gets explicit VisitLink and OkINoticed buttons; without
                // one, no buttons are added here.
                if (!message.Url.IsNullOrEmpty())
                {
                    messageDialog.AddButton(DialogButtonTypes.Secondary, "VisitLink", () =>
                    {
                        try
                        {
                            // Only absolute http or https URLs are opened; anything else is
                            // silently ignored, and any exception from Process.Start is swallowed
                            // so the dialog stays usable.
                            if (Uri.TryCreate(message.Url, UriKind.Absolute, out Uri linkUri)
                                && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
                            {
                                Process.Start(linkUri.AbsoluteUri);
                            }
                        }
                        catch { }
                    });

                    messageDialog.AddButton(DialogButtonTypes.Secondary, "OkINoticed", null);
                }

                await messageDialog.ShowDialogAsync(true, false);
            });
        }

        private void FrameBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not pressed, for example on a
                // right click, and that case is simply ignored.
                DragMove();
            }
            catch { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The splash screen is the first page shown once the window has loaded.
            FadeView(new SplashScreenPage());
        }

        /// <summary>
        /// Assigning Content last means the 600 ms fade set just before applies to this change; the
        /// Easing left by SlideViewAsync is not reset here and carries over.
        /// </summary>
        public static void FadeView(FrameworkElement view)
        {
            if (DesignerProperties.GetIsInDesignMode(Instance)) return;

            Instance.Navigator.Duration = TimeSpan.FromMilliseconds(600);
            Instance.Navigator.Transition = new FadeTransition();
            Instance.Navigator.Content = view;
        }

        /// <summary>
        /// Hit testing stays off for the 500 ms that matches the transition Duration, so clicks
        /// cannot reach the page while it is sliding in.
        /// </summary>
        public static async Task SlideViewAsync(FrameworkElement view, bool isBack = false)
        {
            view.IsHitTestVisible = false;

            var transition = new SlideAndZoomTransition();
            transition.MinZoom = 1;
            transition.MinAlpha = 1;
            transition.StartSlideAt = 0.025;
            // isBack slides left to right, the reverse of the forward right-to-left direction.
            transition.SlideDirection = isBack ? System.Windows.FlowDirection.LeftToRight : System.Windows.FlowDirection.RightToLeft;
            // This later assignment replaces the MinAlpha of 1 set above, so the content fades
            // while sliding.
            transition.MinAlpha = 0;

            PowerEase ease = new PowerEase();
            ease.EasingMode = EasingMode.EaseInOut;

            Instance.Navigator.Easing = ease;
            Instance.Navigator.Duration = TimeSpan.FromMilliseconds(500);
            Instance.Navigator.Transition = transition;
            Instance.Navigator.Content = view;

            await Task.Delay(500);
            view.IsHitTestVisible = true;
        }

        public static void HideCloseButton()
        {
            // HoldEnd keeps the final opacity after the 300 ms animation instead of reverting to
            // the prior value.
            Instance.BtnClose.AnimateOpacity(to: 0, milliseconds: 300, fillBehavior: FillBehavior.HoldEnd);
        }

        public static void ShowCloseButton()
        {
            Instance.BtnClose.AnimateOpacity(to: 1, milliseconds: 300, fillBehavior: FillBehavior.HoldEnd);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Goes through Window_Closing, which normally cancels the close and sends the window
            // to the tray.
            Close();
        }

        #region Tray

        private void CreateNotifyIcon()
        {
            var notifyIconUri = new Uri("pack://application:,,,/CalmeRel;component/Assets/Images/Icon.ico", UriKind.Absolute);

            ContextMenu contextMenu = (ContextMenu)this.FindResource("TrayMenu");

            // The tray tooltip spans two lines: the app name and then the version from
            // App.VersionString.
            string notifyIconText = $"CalmeRel\nVersion {App.VersionString}";

            this._notifyIcon = new NotifyIconEx(notifyIconUri, notifyIconText, contextMenu);
            this._notifyIcon.DoubleClick += (_, __ ) => { App.ShowWindow(); };
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A normal close is cancelled and turned into a three-second balloon plus
            // App.SendToTray; only an exit request or a restart lets the window close, and then
            // the tray icon is removed.
            if (!_exitRequested && !App.IsRestarting)
            {
                e.Cancel = true;
                this._notifyIcon.BalloonTipIcon = ToolTipIconEx.Info;
                this._notifyIcon.BalloonTipTitle = "CalmeRel";
                this._notifyIcon.BalloonTipText = "Minimized to system tray";
                this._notifyIcon.ShowBalloonTip(3000);

                App.SendToTray();
            }
            else
            {
                this._notifyIcon.Visible = false;
                this._notifyIcon.Dispose();
                this._notifyIcon = null;
            }
        }

        /// <summary>
        /// The menu item is disabled at once to prevent repeated exits, and the window is shown so
        /// the confirmation dialog is visible; choosing No re-enables it.
        /// </summary>
        private async void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            _exitMenuItem.IsEnabled = false;
            App.ShowWindow();

            // Asks for confirmation only while a connection is busy; otherwise it exits at once.
            if (this._connectionService.State == ConnectionStates.Busy)
            {
                WarningModalDialog exitDialog = new WarningModalDialog(DialogTypes.Warning, "Warning", "ExitMessage");
                exitDialog.AddButton(DialogButtonTypes.Primary, "Yes", async () =>
                {
                    await ExitAsync();
                });
                exitDialog.AddButton(DialogButtonTypes.Secondary, "No", () =>
                {
                    _exitMenuItem.IsEnabled = true;
                });
                await exitDialog.ShowDialogAsync();
            }
            else
            {
                await ExitAsync();
            }
        }

        /// <summary>
        /// Order matters: the client is stopped first, then any busy connection is brought to rest
        /// according to its progress, and only then is the exit flag set, which Close needs to get
        /// past Window_Closing.
        /// </summary>
        public async Task ExitAsync()
        {
            await this._clientService.StopAndDisposeConnectionAsync();

            // Connected disconnects, Connecting cancels, and Canceling or Disconnecting awaits the
            // operation already running; any other progress value proceeds straight to closing.
            if (this._connectionService.State == ConnectionStates.Busy)
            {
                if (_connectionService.Progress == ConnectionProgress.Connected)
                {
                    await _connectionService.DisconnectAsync(ConnectionDropReason.Unexpected);
                }
                else if (_connectionService.Progress == ConnectionProgress.Connecting)
                {
                    await _connectionService.CancelAsync(CancelReason.Unexpected);
                }
                else if (_connectionService.Progress == ConnectionProgress.Canceling)
                {
                    await _connectionService.WaitForCancelAsync();
                }
                else if (_connectionService.Progress == ConnectionProgress.Disconnecting)
                {
                    await _connectionService.WaitForDisconnectAsync();
                }
            }

            this._notifyIcon.Visible = false;
            this._notifyIcon.Dispose();
            // Must be set before Close, otherwise Window_Closing would cancel the close and
            // minimize to the tray instead.
            _exitRequested = true;
            Close();
        }

        /// <summary>
        /// Captured from the sender in MenuExit_Initialized; it is null until that event fires for
        /// the tray menu's exit item.
        /// </summary>
        private MenuItem _exitMenuItem;

        private void MenuExit_Initialized(object sender, EventArgs e)
        {
            _exitMenuItem = sender as MenuItem;
        }

        private void MenuShowProgram_Click(object sender, RoutedEventArgs e)
        {
            App.ShowWindow();
        }

        #endregion tray
    }
}
