/*
 * Presents local settings (language, theme, default protocol and kill switch) and links to
 * external test pages, reading each setting from the local setting repository in the constructor.
 * The kill switch is written back on every change. Theme and protocol are read back from their
 * dialogs after they close, and the page follows LanguageManager's language changes. Choosing a
 * new language goes through a restart prompt; confirming it stores the language and resets the
 * synced data in one transaction before the application restarts.
 */
using CalmeRel.Controllers;
using CalmeRel.Libraries.Services;
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Models.ViewModels;
using CalmeRel.Repositories;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.Pages
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl, INotifyPropertyChanged
    {
        private readonly ILinkRepository _linkRepository;
        private readonly IClientService _clientService;
        private readonly IApiController _apiController;
        private readonly IMemoryCache _memoryCache;
        private readonly ILocalSettingRepository _localSettingRepository;
        private readonly IServerRepository _serverRepository;
        private readonly IServiceRepository _serviceRepository;
        private readonly ITagRepository _tagRepository;
        private readonly IMessageRepository _messageRepository;
        /// <summary>
        /// These hold the loaded setting records, so later changes are written back to the same
        /// records.
        /// </summary>
        private Setting<bool> _killSwitchEnabledSetting;
        private Setting<int> _languageSetting;
        private MenuPage _menuPage;
        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<LinkViewModel> LinkItems { get; set; }
        private LanguageDictionary _currentLanguage;
        public LanguageDictionary CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                _currentLanguage = value;
                RaisePropertyChanged();
            }
        }
        private ThemeSelectionType _currentThemeSelectionType;
        public ThemeSelectionType CurrentThemeSelectionType
        {
            get => _currentThemeSelectionType;
            set
            {
                _currentThemeSelectionType = value;
                RaisePropertyChanged();
            }
        }
        private ProtocolSelectionTypes _currentProtocolType;
        public ProtocolSelectionTypes CurrentProtocolType
        {
            get => _currentProtocolType;
            set
            {
                _currentProtocolType = value;
                RaisePropertyChanged();
            }
        }
        private bool _killSwitchEnabled;
        /// <summary>
        /// Every assignment is written straight to the local settings store, including the
        /// constructor's first assignment, which writes back the value just loaded.
        /// _killSwitchEnabledSetting must be loaded before this setter runs, because the setter
        /// updates that record.
        /// </summary>
        public bool KillSwitchEnabled
        {
            get => _killSwitchEnabled;
            set
            {
                _killSwitchEnabled = value;
                _killSwitchEnabledSetting.Value = value;
                _localSettingRepository.Update(_killSwitchEnabledSetting);
                RaisePropertyChanged();
            }
        }

        public SettingsPage(MenuPage menuPage)
        {
            _menuPage = menuPage;
            _memoryCache = App.ServiceProvider.GetService<IMemoryCache>();
            _linkRepository = App.ServiceProvider.GetService<ILinkRepository>();
            _apiController = App.ServiceProvider.GetService<IApiController>();
            _localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>();
            _serverRepository = App.ServiceProvider.GetService<IServerRepository>();
            _serviceRepository = App.ServiceProvider.GetService<IServiceRepository>();
            _tagRepository = App.ServiceProvider.GetService<ITagRepository>();
            _messageRepository = App.ServiceProvider.GetService<IMessageRepository>();

            // The language record is only kept here; it is changed and written in ChangeLanguage.
            _languageSetting = _localSettingRepository.FindByName<int>("Language");

            // Stored integers are cast to the enums without a range check, so an unknown number
            // becomes an enum value with no named member.
            var protocolTypeSetting = _localSettingRepository.FindByName<int>("ProtocolSelectionType");
            CurrentProtocolType = (ProtocolSelectionTypes)protocolTypeSetting.Value;

            var themeSelectionTypeSetting = _localSettingRepository.FindByName<int>("ThemeSelectionType");
            CurrentThemeSelectionType = (ThemeSelectionType)themeSelectionTypeSetting.Value;

            _killSwitchEnabledSetting = _localSettingRepository.FindByName<bool>("KillSwitchEnabled");
            KillSwitchEnabled = _killSwitchEnabledSetting.Value;
            
            // Assigned to the field rather than the property, so no notification is raised before
            // the bindings exist; later changes arrive through LanguageManager_LanguageChanged.
            _currentLanguage = LanguageManager.CurrentLanguage;
            LanguageManager.LanguageChanged += LanguageManager_LanguageChanged;

            InitializeComponent();
            DataContext = this;
        }

        private void LanguageManager_LanguageChanged()
        {
            CurrentLanguage = LanguageManager.CurrentLanguage;
        }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }

        private async void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.HideCloseButton();
            await MainWindow.SlideViewAsync(_menuPage, true);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The dialog is opened with false, and this page listens for its OnLanguageChanged event;
        /// a new language takes effect only through the restart prompt that the handler shows.
        /// </summary>
        private async void BtnLanguage_Click(object sender, RoutedEventArgs e)
        {
            var languageModalDialog = new LanguageModalDialog(false);
            languageModalDialog.OnLanguageChanged += LanguageModalDialog_OnLanguageChanged;
            await languageModalDialog.ShowDialogAsync();
        }

        /// <summary>
        /// Restart persists the chosen language and restarts the application. Discard closes the
        /// prompt with no change, so the stored language stays as it was.
        /// </summary>
        private async void LanguageModalDialog_OnLanguageChanged(LanguageDictionary languageDictionary)
        {
            var restartDialog = new WarningModalDialog(DialogTypes.Warning, "Warning", "AppRestartMessage");
            restartDialog.AddButton(DialogButtonTypes.Primary, "Restart", () =>
            {
                ChangeLanguage(languageDictionary.LanguageName);
                App.RestartApplication();
            });

            restartDialog.AddButton(DialogButtonTypes.Secondary, "Discard", () => {});

            await restartDialog.ShowDialogAsync();
        }

        /// <summary>
        /// Writes the new language, clears the LastSyncDateTime setting to null and deletes all
        /// stored servers, services, messages and tags. All of this runs between one BeginTrans and
        /// Commit on Context, so the reset is committed together.
        /// </summary>
        private void ChangeLanguage(Languages language)
        {
            Context.BeginTrans();
            _languageSetting.Value = (int)language;
            _localSettingRepository.Update(_languageSetting);
            var lastSyncDateTimeSetting = _localSettingRepository.FindByName<long?>("LastSyncDateTime");
            lastSyncDateTimeSetting.Value = null;
            _localSettingRepository.Update(lastSyncDateTimeSetting);
            _serverRepository.DeleteAll(false);
            _serviceRepository.DeleteAll(false);
            _messageRepository.DeleteAll(false);
            _tagRepository.DeleteAll(false);
            Context.Commit();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The selection is read back only after the dialog closes; this page does not write the
        /// protocol setting itself.
        /// </summary>
        private async void BtnDefaultProtocol_Click(object sender, RoutedEventArgs e)
        {
            var defaultProtocolModal = new ProtocolTypeModalDialog();
            await defaultProtocolModal.ShowDialogAsync();
            CurrentProtocolType = defaultProtocolModal.GetSelectedProtocolType();
        }

        /// <summary>
        /// As with the protocol, the theme is read from the dialog after it closes and is only
        /// shown here, not stored by this page.
        /// </summary>
        private async void BtnThemeSelection_Click(object sender, RoutedEventArgs e)
        {
            var themeSelectionTypeModalDialog = new ThemeSelectionTypeModalDialog();
            await themeSelectionTypeModalDialog.ShowDialogAsync();
            CurrentThemeSelectionType = themeSelectionTypeModalDialog.GetSelectedThemeSelectionType();
        }

        /// <summary>
        /// All three tool buttons follow one pattern: look up a link by key in the link repository
        /// and pass its URL to Process.Start. Nothing happens if the key is absent, and any
        /// exception from Process.Start is swallowed.
        /// </summary>
        private void BtnSpeedTest_Click(object sender, RoutedEventArgs e)
        {
            var link = _linkRepository.FirstOrDefault(l => l.KeyName == "SpeedTestLink");
            if (link != null)
            {
                try
                {
                    Process.Start(link.Url);
                }
                catch 
                { }
            }
        }

        private void BtnIpAddressChecker_Click(object sender, RoutedEventArgs e)
        {
            var link = _linkRepository.FirstOrDefault(l => l.KeyName == "IpAddressCheckLink");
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

        private void BtnDnsLeakTest_Click(object sender, RoutedEventArgs e)
        {
            var link = _linkRepository.FirstOrDefault(l => l.KeyName == "DnsLeakLink");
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
