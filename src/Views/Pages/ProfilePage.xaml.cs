/*
 * Shows the signed-in account's name, plan and days left, and offers navigation to sessions, plan
 * pages, language, password change and logout. The constructor reads the account from the user
 * manager service once. Loaded and the connection service's progress events keep ConnectionIsIdle
 * and IsChangePasswordEnabled current. A test account, detected from its group category, is
 * limited: password change waits for an idle connection, and the sessions button shows an upgrade
 * dialog instead. Loaded and Unloaded must run in pairs, since one subscribes to progress updates
 * and the other removes that subscription.
 */
using CalmeRel.Libraries.Services;
using CalmeRel.Controllers;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.Pages
{
    /// <summary>
    /// Interaction logic for ProfilePage.xaml
    /// </summary>
    public partial class ProfilePage : UserControl, INotifyPropertyChanged
    {
        private readonly ILinkRepository _linkRepository;
        private readonly IApiController _apiController;
        private readonly IClientService _clientService;
        private readonly IMemoryCache _memoryCache;
        private readonly IServerSettingRepository _serverSettingRepository;
        private readonly ILocalSettingRepository _localSettingRepository;
        private readonly IUserManagerService _userManagerService;
        private readonly IConnectionService _connectionService;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// IsTestAccount, Username and Plan raise no change notification; they are set once in the
        /// constructor before InitializeComponent, so the bindings read their final values.
        /// </summary>
        public bool IsTestAccount { get; set; }
        public string Username { get; set; }
        public string Plan { get; set; }
        private bool _connectionIsIdle;
        public bool ConnectionIsIdle
        {
            get => _connectionIsIdle;
            set
            {
                _connectionIsIdle = value;
                RaisePropertyChanged(nameof(ConnectionIsIdle));
            }
        }
        private bool _isChangePasswordEnabled;
        public bool IsChangePasswordEnabled
        {
            get => _isChangePasswordEnabled;
            set
            {
                _isChangePasswordEnabled = value;
                RaisePropertyChanged(nameof(IsChangePasswordEnabled));
            }
        }
        private int _daysLeft;
        public int DaysLeft
        {
            get => _daysLeft;
            set
            {
                _daysLeft = value;
                RaisePropertyChanged(nameof(DaysLeft));
            }
        }
        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        private MenuPage _menuPageInstance;
        public ProfilePage(MenuPage menuPageInstance)
        {
            _menuPageInstance = menuPageInstance;
            _memoryCache = App.ServiceProvider.GetService<IMemoryCache>();
            _linkRepository = App.ServiceProvider.GetService<ILinkRepository>();
            _apiController = App.ServiceProvider.GetService<IApiController>();
            _clientService = App.ServiceProvider.GetService<IClientService>();
            _serverSettingRepository = App.ServiceProvider.GetService<IServerSettingRepository>();
            _localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>();
            _userManagerService = App.ServiceProvider.GetService<IUserManagerService>();
            _connectionService = App.ServiceProvider.GetService<IConnectionService>();

            // The account's group category supplies both the test-account flag, set when its Id
            // equals 2, and the Plan text, taken from its Name.
            var account = _userManagerService.Account;

            Username = _userManagerService.GetUsername();

            IsTestAccount = account.GroupCategory.Id == 2;

            Plan = account.GroupCategory.Name;

            // ConnectionIsIdle is still false at this point, so a test account starts with
            // password change off until the page has loaded. Any other account always has it on.
            IsChangePasswordEnabled = !IsTestAccount || ConnectionIsIdle;

            InitializeComponent();
            DataContext = this;
        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }

        /// <summary>
        /// Hides the window's close button before sliding back to the menu page that opened this
        /// one.
        /// </summary>
        private async void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.HideCloseButton();
            await MainWindow.SlideViewAsync(_menuPageInstance, true);
        }

        private async void BtnLanguage_Click(object sender, RoutedEventArgs e)
        {
            var languageModalDialog = new LanguageModalDialog(true);
            await languageModalDialog.ShowDialogAsync();
        }

        /// <summary>
        /// Reads DaysLeft and the connection state on each load and subscribes to progress updates.
        /// UserControl_Unloaded removes the same handler, so each load and unload pair adds and
        /// then removes one subscription.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DaysLeft = _userManagerService.DaysLeft;
            _connectionService.OnProgressChanged += ConnectionService_OnProgressChanged;
            ConnectionIsIdle = _connectionService.State == ConnectionStates.Idle;
            // A test account can change its password only while the connection state is Idle; any
            // other account always can. For example, a test account whose state is not Idle gets
            // false.
            IsChangePasswordEnabled = ConnectionIsIdle || !IsTestAccount;
        }

        /// <summary>
        /// Re-evaluates on every progress report using the service's current State; the reported
        /// progress value itself is not read.
        /// </summary>
        private void ConnectionService_OnProgressChanged(ConnectionProgress connectionProgress)
        {
            ConnectionIsIdle = _connectionService.State == ConnectionStates.Idle;
            IsChangePasswordEnabled = ConnectionIsIdle || !IsTestAccount;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _connectionService.OnProgressChanged -= ConnectionService_OnProgressChanged;
        }

        private async void BtnActiveSessions_Click(object sender, RoutedEventArgs e)
        {
            // Test accounts see the premium-upgrade dialog and stop here, so no sessions request
            // is made.
            if (IsTestAccount)
            {
                var premiumDialog = new WarningModalDialog(DialogTypes.PremiumAccount, "UpgradeToPremiumAccount", "PremiumAccountDescription");
                await premiumDialog.ShowDialogAsync();
                return;
            }

            // IsLoading is on only while the request runs; the sessions page is opened with
            // response.Result after the flag is cleared.
            IsLoading = true;
            var response = await _apiController.GetActiveSessionsAsync(Username);
            IsLoading = false;
            await MainWindow.SlideViewAsync(new ActiveSessionsPage(this, response.Result));
        }

        private async void BtnRenewAccount_Click(object sender, RoutedEventArgs e)
        {
            await MainWindow.SlideViewAsync(new PlansPage(this, PlansPageState.Recharge));
        }

        private async void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the whole page blocks further clicks while logout runs.
            // SetResourceReference makes the label follow the LoggingOut resource of the active
            // dictionary.
            this.IsEnabled = false;
            TxtLogout.SetResourceReference(TextBlock.TextProperty, "LoggingOut");
            await _clientService.LogoutAsync(LogoutReason.UserAction);
        }

        private async void BtnPurchaseAccount_Click(object sender, RoutedEventArgs e)
        {
            await MainWindow.SlideViewAsync(new PlansPage(this, PlansPageState.Purchase));
        }

        /// <summary>
        /// Looks up the link stored under ChangePasswordLink and passes its URL to Process.Start.
        /// If no such link exists nothing happens, and any exception from Process.Start is
        /// swallowed, so the click then has no visible effect.
        /// </summary>
        private void BtnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            var link = _linkRepository.FirstOrDefault(l => l.KeyName == "ChangePasswordLink");
            if (link != null)
            {
                try
                {
                    Process.Start(link.Url);
                }
                catch
                {
                }
            }
        }
    }
}
