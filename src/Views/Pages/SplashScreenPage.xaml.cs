/*
 * Runs the startup sequence behind the splash page and then chooses which page to show. The Loaded
 * handler first asks for a language if none is set, then awaits disconnecting services and
 * installing drivers, then starts network setup and login. Network setup finds the default
 * adapter, applies DNS servers from server settings and turns IPv6 off, skipping each step it
 * cannot do. Login sends stored credentials, offers retry or exit on failure, walks through any
 * software update, and then fades to HomePage or LoginPage depending on the account status
 * returned.
 */
using CalmeRel.Libraries.Models.API;
using CalmeRel.Libraries.Services;
using CalmeRel.Repositories;
using CalmeRel.Services;
using CalmeRel.Utils;
using CalmeRel.Wrappers;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.Pages
{
    /// <summary>
    /// Interaction logic for SplashScreenPage.xaml
    /// </summary>
    public partial class SplashScreenPage : UserControl
    {
        /// <summary>
        /// Resolved in the constructor from App.ServiceProvider; GetService returns null for an
        /// unregistered type, so a missing registration only fails when the field is first used.
        /// </summary>
        private readonly IClientService _clientService;
        private readonly ILocalSettingRepository _localSettingRepository;
        private readonly IMessageService _messageService;
        private readonly IServerSettingRepository _serverSettingRepository;
        private readonly INetworkManagerService _networkManagerService;
        private readonly IConnectionService _connectionService;
        private readonly IMemoryCache _memoryCache;
        private readonly IDriverManagerService _driverManagerService;

        public SplashScreenPage()
        {
            _clientService = App.ServiceProvider.GetService<IClientService>();
            _localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>();
            _serverSettingRepository = App.ServiceProvider.GetService<IServerSettingRepository>();
            _networkManagerService = App.ServiceProvider.GetService<INetworkManagerService>();
            _connectionService = App.ServiceProvider.GetService<IConnectionService>();
            _messageService = App.ServiceProvider.GetService<IMessageService>();
            _memoryCache = App.ServiceProvider.GetService<IMemoryCache>();
            _driverManagerService = App.ServiceProvider.GetService<IDriverManagerService>();
            InitializeComponent();
        }

        /// <summary>
        /// The awaited steps run in order: language first, then forced disconnect, then driver
        /// install. ApplyNetworkSettings and LoginAsync are async void, so each runs only until its
        /// first await before the next starts, and login does not wait for DNS or IPv6 changes to
        /// finish.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (LanguageManager.CurrentLanguage is null)
            {
                LanguageModalDialog languageModalDialog = new LanguageModalDialog(true);
                await languageModalDialog.ShowDialogAsync();
            }
            await _connectionService.ForceDisconnectAllServicesAsync();
            await _driverManagerService.InstallAllDriversAsync();
            ApplyNetworkSettings();
            LoginAsync();
        }

        private async void LoginAsync()
        {
            // Credentials are read again on every call, so a Retry from the error dialog picks up
            // values saved since the last attempt.
            var username = _localSettingRepository.FindValueByName("Username");
            var password = _localSettingRepository.FindValueByName("Password");
            _clientService.SetCredentials(username, password);
            var response = await _clientService.AuthenticateAndFetchDataAsync();
            // A non-null Error ends this attempt here; nothing below runs until a Retry starts a
            // new call.
            if (response.Error is not null)
            {
                var dialogTitle = "";
                var dialogMessage = "";

                WarningModalDialog warningModal;

                // Check error type and reason
                if (response.Error is NoInternetException)
                {
                    dialogTitle = "NoInternetConnection";
                    dialogMessage = "InternetError";

                    warningModal = new WarningModalDialog(DialogTypes.InternetError, dialogTitle, dialogMessage);
                }
                else
                {
                    dialogTitle = "ServerErrorTitle";
                    if (response.StatusCode.HasValue)
                    {
                        // The template comes from FromDictionary and its placeholder is filled in,
                        // e.g. StatusCode 503 replaces {STATUS_CODE} with "503".
                        dialogMessage = "ServerErrorWithStatusCode".FromDictionary().Replace("{STATUS_CODE}", response.StatusCode.ToString());
                    }
                    else
                    {
                        dialogMessage = "ServerError";
                    }

                    warningModal = new WarningModalDialog(DialogTypes.ServerError, dialogTitle, dialogMessage);
                }

                warningModal.AddButton(DialogButtonTypes.Primary, "Retry", () =>
                {
                    // Starts a fresh, independent LoginAsync call; this call has already returned
                    // after its dialog.
                    LoginAsync();
                });
                warningModal.AddButton(DialogButtonTypes.Secondary, "Exit", async () => await MainWindow.Instance.ExitAsync());

                // Show warning modal
                await warningModal.ShowDialogAsync();
                return;
            }

            var data = response.Result;

            // Captured before the update dialogs so the page choice below uses the status from
            // this response.
            IbsngAuthStatus accountStatus = data.Account.Status;

            // Software update handling is silent at this stage, and if it fails it will not block continuing to main window

            SoftwareUpdate? updateData = data.SoftwareUpdate;

            if (updateData is not null && updateData.IsUpdateAvailable)
            {
                var dialogResult = SoftwareUpdateDialogResult.NotSet;

                // The loop ends only when the update dialog reports something other than NotSet or
                // ErrorOccurred. After an error, the Retry button has no action and leaves
                // dialogResult as ErrorOccurred, so the update dialog opens again; Cancel sets
                // Canceled and ends the loop; a forced update offers only Exit.
                while (dialogResult is SoftwareUpdateDialogResult.NotSet or SoftwareUpdateDialogResult.ErrorOccurred)
                {
                    SoftwareUpdateModalDialog softwareUpdateDialog = new SoftwareUpdateModalDialog(updateData);
                    await softwareUpdateDialog.ShowDialogAsync();

                    dialogResult = softwareUpdateDialog.DialogResult;

                    if (dialogResult is SoftwareUpdateDialogResult.ErrorOccurred)
                    {
                        var errorDialog = new WarningModalDialog(DialogTypes.ServerError, "Error", "An error occurred while downloading the update, Please make sure that you have an active internet connection and try again.");
                        errorDialog.AddButton(DialogButtonTypes.Primary, "Retry");
                        if (updateData.IsForceUpdate)
                            errorDialog.AddButton(DialogButtonTypes.Secondary, "Exit", async () =>
                            {
                                MainWindow.Instance.Disable();
                                await MainWindow.Instance.ExitAsync();
                            });
                        else
                            errorDialog.AddButton(DialogButtonTypes.Secondary, "Cancel", () => dialogResult = SoftwareUpdateDialogResult.Canceled);

                        await errorDialog.ShowDialogAsync(showBlurredBackground: false, dialogCanBeClosed: false);
                    }
                }
            }

            // Only OK and FirstUse count as signed in; any other status goes to the login page.
            if (accountStatus is IbsngAuthStatus.OK or IbsngAuthStatus.FirstUse)
            {
                // Stores the local sign-in time as ticks in the shared memory cache under
                // "LoginDateTimeTicks".
                _memoryCache.Set("LoginDateTimeTicks", DateTime.Now.Ticks);

                // Show main window and make it visible
                MainWindow.FadeView(new HomePage());

                var serverDateTime = new DateTime(data.ServerTime.Ticks, DateTimeKind.Utc);
                // ExpiryDate is read with .Value, so these statuses require the account to have an
                // expiry date; a null one throws here.
                var expiryDateTime = new DateTime(data.Account.ExpiryDate.Value.Ticks, DateTimeKind.Utc);
                // Negative spans clamp to 0 and the cast truncates: an expiry 60 hours after
                // server time gives 2.5 days, which becomes 2 and shows the dialog; 72 hours gives
                // 3 and does not.
                var remainingDays = (int)Math.Max(0, (expiryDateTime - serverDateTime).TotalDays);
                if (remainingDays < 3)
                {
                    // Must show this modal after main window is fully loaded
                    await Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        // Because the Action wraps an async lambda, the awaited dispatcher
                        // operation finishes once the dialog starts showing, not when it closes.
                        UserExpiredModalDialog dialog = new UserExpiredModalDialog(remainingDays, HomePage.Instance);
                        await dialog.ShowDialogAsync(showBlurredBackground: true, dialogCanBeClosed: false);
                    }));
                }
            }
            else
            {
                // Show login page and make it visible
                var loginPage = new LoginPage();
                MainWindow.FadeView(loginPage);
            }
        }

        private async void ApplyNetworkSettings()
        {
            // No default network or an adapter that Initialize rejects (it throws when its WMI
            // objects are missing) ends the method without changing anything.
            var internetNic = NicHelper.GetDefaultNetwork();
            if (internetNic is null)
                return;

            NetworkAdapter internetAdapter;
            try
            {
                internetAdapter = NetworkAdapter.Initialize(internetNic);
            }
            catch
            {
                return;
            }

            // Set DNS
            var primaryDns = _serverSettingRepository.FindValueByName("PrimaryDns");
            var secondaryDns = _serverSettingRepository.FindValueByName("SecondaryDns");
            // DNS is changed only when both server values exist; one missing value leaves the
            // adapter's DNS as it is.
            if (primaryDns is not null && secondaryDns is not null)
                await internetAdapter.SetDnsAsync(primaryDns, secondaryDns);

            // IPv6Enabled reflects whether the interface supports IPv6 when the adapter was built;
            // any failure while disabling it is ignored.
            if (!internetAdapter.IPv6Enabled)
                return;

            // Disable IPv6
            try
            {
                await internetAdapter.DisableIPv6Async();
            }
            catch { }
        }
    }
}
