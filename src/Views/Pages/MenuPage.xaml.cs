/*
 * A menu page that toggles the theme, lists links the user can open, and moves on to the settings,
 * profile and recharge pages. It rebuilds its link list from the repository when created. After
 * that it patches the list from the client service's link-change events and keeps ConnectionIsIdle
 * in step with the connection service. Those two subscriptions are added on Load and removed on
 * Unload. The page that opened the menu is kept so Back can slide to it, unless the connection has
 * since ended.
 */
using CalmeRel.Models.ViewModels;
using CalmeRel.Repositories;
using CalmeRel.Services;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using CalmeRel.Libraries.Services;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace CalmeRel.Views.Pages;

/// <summary>
/// Interaction logic for MenuPage.xaml
/// </summary>
public partial class MenuPage : UserControl, INotifyPropertyChanged
{

    private readonly ILinkRepository _linkRepository;
    private readonly IClientService _clientService;
    private readonly IThemeManagerService _themeManagerService;
    private readonly IConnectionService _connectionService;
    public ObservableCollection<LinkViewModel> LinkItems { get; set; }

    private Themes _theme;
    public Themes Theme
    {
        get => _theme;
        set
        {
            _theme = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Bound by the view; it reflects whether the connection service's State is Idle.
    /// </summary>
    private bool _connectionIsIdle;
    public bool ConnectionIsIdle
    {
        get => _connectionIsIdle;
        set
        {
            _connectionIsIdle = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Kept so Back can return to the page that opened the menu, such as a running ConnectedPage.
    /// </summary>
    UserControl _previousPage;
    public MenuPage(UserControl previousPage)
    {
        _previousPage = previousPage;
        _linkRepository = App.ServiceProvider.GetService<ILinkRepository>()!;
        _clientService = App.ServiceProvider.GetService<IClientService>()!;
        _themeManagerService = App.ServiceProvider.GetService<IThemeManagerService>()!;
        _connectionService = App.ServiceProvider.GetService<IConnectionService>()!;
        ThemeManager.ThemeChanged += ThemeManager_ThemeChanged;
        Theme = ThemeManager.CurrentTheme.Theme;
        LinkItems = new ObservableCollection<LinkViewModel>();

        // Only links flagged for the menu are shown, in ascending OrderIndex order.
        var links = _linkRepository.Query()
                     .Where(l => l.DisplayOnMenu)
                     .OrderBy(l => l.OrderIndex).ToList();

        foreach (var link in links)
        {
            var linkItem = new LinkViewModel(link);
            LinkItems.Add(linkItem);
        }

        InitializeComponent();
        DataContext = this;
    }

    private void ThemeManager_ThemeChanged()
    {
        Theme = ThemeManager.CurrentTheme.Theme;
    }

    private void ClientService_OnLinkChanged(CalmeRel.Models.API.Link link)
    {
        // Links are matched by Id. An unknown link is added at the end, not at its OrderIndex
        // position, and only if it is flagged for the menu. A known link is updated in place even
        // if it is no longer flagged.
        var linkViewModel = LinkItems.FirstOrDefault(l => l.Id == link.Id);
        if (linkViewModel == null)
        {
            if (link.DisplayOnMenu)
            {
                linkViewModel = new LinkViewModel(link);
                LinkItems.Add(linkViewModel);
            }
        }
        else
        {
            linkViewModel.Update(link);
        }
    }

    #region Events
    public event PropertyChangedEventHandler? PropertyChanged;
    public void RaisePropertyChanged([CallerMemberName] string callerName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
    }
    #endregion

    private void BtnChangeTheme_Click(object sender, RoutedEventArgs e)
    {
        // Any theme other than Dark becomes Dark, and Dark becomes Light.
        var newTheme = Theme == Themes.Dark ? Themes.Light : Themes.Dark;
        Theme = newTheme;
        _themeManagerService.SaveTheme(newTheme);

        // Recording the switch as manual marks the theme as the user's own choice.
        _themeManagerService.ChangeThemeSelectionType(ThemeSelectionType.ManualSwitch);
    }

    private void BtnLink_Click(object sender, RoutedEventArgs e)
    {
        // The button's DataContext is the LinkViewModel of the templated item it belongs to.
        var link = ((Button)sender).DataContext as LinkViewModel;

        try
        {
            // Any exception from starting the URL is caught and ignored, so a bad link has no
            // visible effect.
            Process.Start(link.Url);
        }
        catch { }
    }

    private async void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        MainWindow.ShowCloseButton();

        // Once disconnected, Back goes to the home page, so a page stored while connected is not
        // shown again.
        if (_connectionService.Progress == ConnectionProgress.Disconnected)
        {
            _previousPage = HomePage.Instance;
        }

        await MainWindow.SlideViewAsync(_previousPage, true);
    }

    /// <summary>
    /// Removes the handlers added in UserControl_Loaded, so each show of the page subscribes
    /// exactly once.
    /// </summary>
    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        _clientService.OnLinkChanged -= ClientService_OnLinkChanged;
        _connectionService.OnProgressChanged -= ConnectionService_OnProgressChanged;
    }

    private async void BtnSettings_Click(object sender, RoutedEventArgs e)
    {
        MainWindow.ShowCloseButton();
        await MainWindow.SlideViewAsync(new SettingsPage(this), false);
    }

    private async void BtnProfile_Click(object sender, RoutedEventArgs e)
    {
        MainWindow.ShowCloseButton();
        await MainWindow.SlideViewAsync(new ProfilePage(this), false);
    }

    private async void BtnChargeAccount_Click(object sender, RoutedEventArgs e)
    {
        MainWindow.ShowCloseButton();
        // The Recharge state is passed so each plan item is built for recharging instead of the
        // default purchase.
        await MainWindow.SlideViewAsync(new PlansPage(this, PlansPageState.Recharge), false);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        _clientService.OnLinkChanged += ClientService_OnLinkChanged;
        _connectionService.OnProgressChanged += ConnectionService_OnProgressChanged;
        // Read at load time because progress changes that happened while the page was unloaded
        // were not observed.
        ConnectionIsIdle = _connectionService.State == ConnectionStates.Idle;
    }

    private void ConnectionService_OnProgressChanged(ConnectionProgress connectionProgress)
    {
        ConnectionIsIdle = _connectionService.State == ConnectionStates.Idle;
    }
}
