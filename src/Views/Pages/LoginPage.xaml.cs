/*
 * Drives the login screen: it reads the username and password, authenticates through the client
 * service, then opens the home page or shows a dialog chosen by the returned account status. A
 * second path gets a free trial account: it requests a captcha, shows the captcha dialog, and on
 * success writes the trial credentials into local settings and runs the same login routine. Both
 * paths lock the panel and swap a button label for a spinner while the request runs, then restore
 * them before any dialog appears. Placeholder labels float above the username and password boxes
 * when a box is focused or already has content, and drop back only when the box is empty.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CalmeRel.Controllers;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Libraries.Services;
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using CalmeRel.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using OSVersionExt;

namespace CalmeRel.Views.Pages
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : UserControl
    {
        /// <summary>
        /// Services are resolved once in the constructor from App.ServiceProvider rather than
        /// injected. The GetService&lt;T&gt; extension returns null for an unregistered type, so a
        /// missing registration surfaces only later, at first use.
        /// </summary>
        private readonly IClientService _clientService;
        private readonly IApiController _apiController;
        private readonly IConnectionService _connectionService;
        private readonly IServerRepository _serverRepository;
        private readonly INetworkManagerService _networkManagerService;
        private readonly IUserManagerService _userManagerService;
        private readonly ILocalSettingRepository _localSettingRepository;
        private readonly ILinkRepository _linkRepository;
        private readonly IMessageService _messageService;
        private readonly IMemoryCache _memoryCache;

        /// <summary>
        /// Bound from the XAML, which works because the constructor sets DataContext to this page.
        /// When the command runs it raises OnExecuted with a CaptchaSession.
        /// </summary>
        public Commands.LoginPageCommands.FreeTrialAccountCommand FreeTrialAccountCommand { get; set; }

        public LoginPage()
        {
            InitializeComponent();

            _clientService = App.ServiceProvider.GetService<IClientService>();
            _apiController = App.ServiceProvider.GetService<IApiController>();
            _connectionService = App.ServiceProvider.GetService<IConnectionService>();
            _serverRepository = App.ServiceProvider.GetService<IServerRepository>();
            _networkManagerService = App.ServiceProvider.GetService<INetworkManagerService>();
            _localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>();
            _messageService = App.ServiceProvider.GetService<IMessageService>();
            _linkRepository = App.ServiceProvider.GetService<ILinkRepository>();
            _memoryCache = App.ServiceProvider.GetService<IMemoryCache>();

            // The command handles the captcha request through the API controller; this page only
            // reacts to its result in FreeTrialAccountCommand_OnExecuted.
            FreeTrialAccountCommand = new Commands.LoginPageCommands.FreeTrialAccountCommand(_apiController);
            FreeTrialAccountCommand.OnExecuted += FreeTrialAccountCommand_OnExecuted;
            DataContext = this;
        }

        /// <summary>
        /// Shows the captcha for the session the command produced. No OnSuccess handler is attached
        /// here, so finishing this dialog does not log in, unlike the dialog opened by
        /// BtnFreeTrialAccount_Click.
        /// </summary>
        private async void FreeTrialAccountCommand_OnExecuted(CaptchaSession captchaSession)
        {
            CaptchaModalDialog captchaModalDialog = new CaptchaModalDialog(captchaSession);
            await captchaModalDialog.ShowDialogAsync();
        }

        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The username is trimmed and lower-cased, so "  Alice " is sent as "alice". The
            // password is passed unchanged, so its spaces and letter case count.
            var username = TxtUsername.Text.Trim().ToLower();
            var password = TxtPassword.Password;
            await LoginAsync(username, password);
        }

        private async Task LoginAsync(string username, string password)
        {
            // The username is trimmed, so a whitespace-only username counts as empty and no
            // request is made; the password is sent as typed.
            if(username == string.Empty || password == string.Empty)
            {
                WarningModalDialog dialog = new WarningModalDialog(DialogTypes.Warning, "Warning", "EnterUsernamePassword");
                await dialog.ShowDialogAsync();
                return;
            }
            // Locks input and fades the button label out and the spinner in over 300 ms. Every
            // path after the request restores this state before it shows a dialog, so the user can
            // act on the dialog's buttons.
            PanelContent.Disable();
            this.Cursor = System.Windows.Input.Cursors.AppStarting;
            OpacityAnimation.AnimateOpacity(BtnLoginText, 1, 0, 300);
            OpacityAnimation.AnimateOpacity(BtnLoginLoading, 0, 1, 300);
            BtnLoginLoading.IsLoading = true;

            // Credentials must be stored on the client service before
            // AuthenticateAndFetchDataAsync, which takes no arguments and reads them from there.
            _clientService.SetCredentials(username, password);

            // Authenticate using API
            ApiResponse<ApiRootObject> response = await _clientService.AuthenticateAndFetchDataAsync();

            PanelContent.Enable();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            OpacityAnimation.AnimateOpacity(BtnLoginText, 0, 1, 300);
            OpacityAnimation.AnimateOpacity(BtnLoginLoading, 1, 0, 300);
            BtnLoginLoading.IsLoading = false;

            // An error response never reaches the status checks below. A NoInternetException gets
            // the internet-error dialog, and any other error gets the server-error dialog.
            if (response.Error != null)
            {
                string dialogTitle, dialogMessage;
                WarningModalDialog warningModal;

                // Check if the error is NoInternetException
                if (response.Error is NoInternetException)
                {
                    dialogTitle = "NoInternetConnection"; 
                    dialogMessage = "InternetError";
                    warningModal = new WarningModalDialog(DialogTypes.InternetError, dialogTitle, dialogMessage);
                }
                else
                {
                    // Handle the general API response error
                    dialogTitle = "ServerErrorTitle"; 

                    // Determine the error message based on the API response error
                    if (response.StatusCode.HasValue)
                        dialogMessage = "ServerErrorWithStatusCode".FromDictionary().Replace("{STATUS_CODE}", response.StatusCode.ToString()); 
                    else
                        dialogMessage = "ServerError";
                    warningModal = new WarningModalDialog(DialogTypes.ServerError, dialogTitle, dialogMessage);
                }
                // Retry calls LoginAsync again with the same captured values, so a failure on
                // retry opens a fresh dialog of the same kind. Cancel only closes the dialog.
                warningModal.AddButton(DialogButtonTypes.Primary, "Retry", async () => await LoginAsync(username, password));
                warningModal.AddButton(DialogButtonTypes.Secondary, "Cancel", () => {  });
                await warningModal.ShowDialogAsync(false, true);
                return;
            }

            var result = response.Result;

            // OK and FirstUse are both treated as a successful login.
            IbsngAuthStatus accountStatus = result.Account.Status;
            if (accountStatus == IbsngAuthStatus.OK || accountStatus == IbsngAuthStatus.FirstUse)
            {
                // Save Login Time
                _memoryCache.Set("LoginDateTimeTicks", DateTime.Now.Ticks);

                // Navigate to Home Page
                MainWindow.FadeView(new Views.Pages.HomePage());

                // Show Renew Account Alert
                DateTime serverDateTime = new DateTime(result.ServerTime.Ticks);
                DateTime expiryDateTime = new DateTime(result.Account.ExpiryDate.Value.Ticks);
                // Remaining days are measured against the server's clock, so a wrong local clock
                // does not change the result.
                double remainingDays = (expiryDateTime - serverDateTime).TotalDays;
                // With expiry 2.5 days after server time, 2.5 < 3 shows the dialog with (int)2.5 =
                // 2. The cast truncates toward zero, so -0.5 days becomes 0.
                if (remainingDays < 3)
                {
                    // The dialog is queued on the dispatcher after navigation has been requested.
                    // The delegate is an async lambda, so awaiting BeginInvoke completes once the
                    // lambda reaches its first await, not when the dialog closes.
                    await this.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        UserExpiredModalDialog dialog = new UserExpiredModalDialog((int)remainingDays, this);
                        await dialog.ShowDialogAsync();
                    }));
                }
            } else if(accountStatus == IbsngAuthStatus.Wrong)
            {
                // Wrong means the server rejected the username or password.
                WarningModalDialog dialog = new WarningModalDialog(DialogTypes.Warning, "Warning", "InvalidUsernameOrPassword");
                await dialog.ShowDialogAsync();
            } else if (accountStatus == IbsngAuthStatus.Expired)
            {
                // Show Renew Account Alert
                DateTime serverDateTime = new DateTime(result.ServerTime.Ticks);
                // This branch uses the same day calculation with no threshold. For an expired
                // account the difference is usually negative, for example -4.7 days, which the
                // cast turns into -4. A status that matches none of these branches shows nothing.
                DateTime expiryDateTime = new DateTime(result.Account.ExpiryDate.Value.Ticks);
                double remainingDays = (expiryDateTime - serverDateTime).TotalDays;

                UserExpiredModalDialog dialog = new UserExpiredModalDialog((int)remainingDays, this);
                await dialog.ShowDialogAsync();
            } else if (accountStatus == IbsngAuthStatus.ExceededMultiLogin)
            {
                WarningModalDialog dialog = new WarningModalDialog(DialogTypes.Warning, "MultiLoginExceededTitle", "MultiLoginExceededMessage");
                await dialog.ShowDialogAsync();
            }
        }

        private void NetworkManagerService_OnInternetNetworkDisconnected(Models.Network obj)
        {
            
        }

        private void TxtUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            // Moves the placeholder up and left, by 55 and 50 units, over 300 ms with sine easing,
            // so it sits above the typed text instead of over it.
            ThicknessAnimation animation = new ThicknessAnimation
            {
                To = new Thickness { Top = -55, Left = -50 },
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new SineEase()
            };
            TxtUsernamePlaceholder.BeginAnimation(FrameworkElement.MarginProperty, animation);
        }

        private void TxtUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            // If the box has text, the placeholder stays raised.
            if (TxtUsername.Text != string.Empty) return;

            ThicknessAnimation animation = new ThicknessAnimation
            {
                To = new Thickness { Top = 0, Left = 0 },
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new SineEase()
            };
            TxtUsernamePlaceholder.BeginAnimation(FrameworkElement.MarginProperty, animation);
        }

        private void TxtUsername_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefilled text, such as values set in UserControl_Loaded, raises the placeholder at
            // once with no animation.
            if (TxtUsername.Text != string.Empty)
            {
                TxtUsernamePlaceholder.Margin = new Thickness { Top = -55, Left = -50 };
            }
        }

        private void TxtPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            ThicknessAnimation animation = new ThicknessAnimation
            {
                To = new Thickness { Top = -55, Left = -50 },
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new SineEase()
            };
            TxtPasswordPlaceholder.BeginAnimation(FrameworkElement.MarginProperty, animation);
        }

        private void TxtPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same rule as the username box: the placeholder drops back only when the password is
            // empty.
            if (TxtPassword.Password != string.Empty) return;

            ThicknessAnimation animation = new ThicknessAnimation
            {
                To = new Thickness { Top = 0, Left = 0 },
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new SineEase()
            };
            TxtPasswordPlaceholder.BeginAnimation(FrameworkElement.MarginProperty, animation);
        }

        private void TxtPassword_Loaded(object sender, RoutedEventArgs e)
        {
            if (TxtPassword.Password != string.Empty)
            {
                TxtPasswordPlaceholder.Margin = new Thickness { Top = -55, Left = -50 };
            }
        }

        private async void BtnFreeTrialAccount_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same lock-and-spinner pattern as LoginAsync, here on the free trial button.
            PanelContent.Disable();
            this.Cursor = System.Windows.Input.Cursors.AppStarting;
            OpacityAnimation.AnimateOpacity(BtnFreeTrialAccountText, 1, 0, 300);
            OpacityAnimation.AnimateOpacity(BtnFreeTrialAccountLoading, 0, 1, 300);
            BtnFreeTrialAccountLoading.IsLoading = true;

            var response = await _apiController.RequestCaptchaAsync();
            // Waits a fixed one second after the response arrives, whether it succeeded or failed,
            // before the UI is unlocked.
            await Task.Delay(1000);

            PanelContent.Enable();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            OpacityAnimation.AnimateOpacity(BtnFreeTrialAccountText, 0, 1, 300);
            OpacityAnimation.AnimateOpacity(BtnFreeTrialAccountLoading, 1, 0, 300);
            BtnFreeTrialAccountLoading.IsLoading = false;

            if (response.Error != null)
            {
                string dialogTitle, dialogMessage;
                WarningModalDialog warningModal;

                // Check if the error is NoInternetException
                if (response.Error is NoInternetException)
                {
                    dialogTitle = "NoInternetConnection";
                    dialogMessage = "InternetError";
                    warningModal = new WarningModalDialog(DialogTypes.InternetError, dialogTitle, dialogMessage);
                }
                else
                {
                    // Handle the general API response error
                    dialogTitle = "ServerErrorTitle";

                    // Determine the error message based on the API response error
                    if (response.StatusCode.HasValue)
                        dialogMessage = "ServerErrorWithStatusCode".FromDictionary().Replace("{STATUS_CODE}", response.StatusCode.ToString());
                    else
                        dialogMessage = "ServerError";
                    warningModal = new WarningModalDialog(DialogTypes.ServerError, dialogTitle, dialogMessage);
                }
                // Retry calls this click handler again with the original sender and event args,
                // repeating the whole lock, request and delay sequence.
                warningModal.AddButton(DialogButtonTypes.Primary, "Retry", () => BtnFreeTrialAccount_Click(sender, e));
                warningModal.AddButton(DialogButtonTypes.Secondary, "Cancel", () => { });
                await warningModal.ShowDialogAsync(false, true);
                return;
            }

            CaptchaModalDialog captchaModalDialog = new CaptchaModalDialog(response.Result);
            // OnSuccess supplies the created test account, which CaptchaModalDialog_OnSuccess
            // turns into a login.
            captchaModalDialog.OnSuccess += CaptchaModalDialog_OnSuccess;
            await captchaModalDialog.ShowDialogAsync();
        }

        private async void CaptchaModalDialog_OnSuccess(TestAccountCredentials testAccount)
        {
            // The "Username" and "Password" settings get the trial credentials before login. These
            // credentials skip the trimming and lower-casing done in BtnLogin_Click.
            var usernameSetting = _localSettingRepository.FindByName<string>("Username");
            var passwordSetting = _localSettingRepository.FindByName<string>("Password");

            usernameSetting.Value = testAccount.Username;
            passwordSetting.Value = testAccount.Password;

            await LoginAsync(testAccount.Username, testAccount.Password);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Load Username and Password from Saved Cache
            var savedUsername = _memoryCache.Get<string>("Username");
            var savedPassword = _memoryCache.Get<string>("Password");

            // Both cached values must be non-empty. If only one is cached, neither box is filled.
            if (!string.IsNullOrEmpty(savedUsername) && !string.IsNullOrEmpty(savedPassword))
            {
                TxtUsername.Text = savedUsername;
                TxtPassword.Password = savedPassword;
            }
        }

        private void CheckShowPassword_Checked(object sender, RoutedEventArgs e)
        {
            // The PasswordBox stays in place but becomes invisible and ignores the mouse, while
            // TxtShowPassword shows a copy of the password taken when the box is checked.
            TxtPassword.Foreground = Brushes.Transparent;
            TxtPassword.IsHitTestVisible = false;
            TxtShowPassword.Text = TxtPassword.Password;
            TxtShowPassword.Visible();
        }

        private void CheckShowPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            // The foreground is restored as a resource reference to "ColorPrimary", so it keeps
            // following that resource. Focus returns to the real password box.
            TxtPassword.SetResourceReference(Control.ForegroundProperty, "ColorPrimary");
            TxtPassword.IsHitTestVisible = true;
            TxtShowPassword.Hidden();
            TxtPassword.Focus();
        }

        private void BtnForgotAccount_Click(object sender, RoutedEventArgs e)
        {
            // If no link is stored under "ForgotAccountLink", the click does nothing. Any
            // exception from Process.Start is swallowed, so a failure to open the URL is silent.
            var forgotAccountLink = _linkRepository.FirstOrDefault(l => l.KeyName == "ForgotAccountLink");
            if(forgotAccountLink != null)
            {
                try
                {
                    System.Diagnostics.Process.Start(forgotAccountLink.Url);
                }
                catch { }
            }
        }

        private async void BtnBuyAccount_Click(object sender, RoutedEventArgs e)
        {
            // PlansPage receives this page and the Purchase state, and is shown with
            // SlideViewAsync with false as its second argument.
            var plansPage = new Views.Pages.PlansPage(this, PlansPageState.Purchase);
            await MainWindow.SlideViewAsync(plansPage, false);
        }
    }
}
