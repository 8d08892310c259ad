/*
 * The home page takes its services from App.ServiceProvider and subscribes to their connection and
 * message events. It exposes the selected service, the selected server, the days left and the
 * unread-message state as bindable properties, with itself as the DataContext. A service change
 * also swaps the protocol icon brush, which is looked up by the service's name. Button handlers
 * slide other pages in or open modal dialogs through MainWindow. Dispose detaches the handlers,
 * because otherwise the services keep calling into the page.
 */
using CalmeRel.Libraries.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalmeRel.Views.Pages
{
    public partial class HomePage : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Properties

        /// <summary>
        /// Assigned at the end of the constructor and cleared in Dispose, so it refers to the most
        /// recently constructed page until that page is disposed.
        /// </summary>
        public static HomePage Instance { get; private set; } = null!;

        #endregion

        #region Properties Binding

        public event PropertyChangedEventHandler? PropertyChanged;

        private Services.IService _selectedService = null!;
        public Services.IService SelectedService
        {
            get => _selectedService;
            set
            {
                _selectedService = value;
                RaisePropertyChanged();
            }
        }

        private Models.IServer _selectedServer = null!;
        public Models.IServer SelectedServer
        {
            get => _selectedServer;
            set
            {
                _selectedServer = value;
                RaisePropertyChanged();
            }
        }

        private int _daysLeft;
        public int DaysLeft
        {
            get => _daysLeft;
            set
            {
                _daysLeft = value;
                RaisePropertyChanged();
            }
        }

        private bool _hasMessages;
        public bool HasMessages
        {
            get => _hasMessages;
            set
            {
                _hasMessages = value;
                RaisePropertyChanged();
            }
        }

        private int _messagesCount;
        public int MessagesCount
        {
            get => _messagesCount;
            set
            {
                _messagesCount = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set once in the constructor, from group category id 2, and it raises no change
        /// notification. It is assigned before DataContext, so bindings still read the final value.
        /// </summary>
        public bool IsTestAccount { get; set; }


        #endregion

        #region Private Members

        private readonly Libraries.Services.IConnectionService _connectionService;
        private readonly Repositories.ILocalSettingRepository _localSettingRepository;
        private readonly IMemoryCache _memoryCache;
        private readonly Services.IMessageService _messageService;
        private readonly IUserManagerService _userManagerService;

        #endregion

        #region Constructor

        public HomePage()
        {
            // A missing registration gives null here, and the null-forgiving operator only
            // silences the warning. The failure would show up as a NullReferenceException at the
            // subscription below.
            _connectionService = App.ServiceProvider.GetService<Libraries.Services.IConnectionService>()!;

            _localSettingRepository = App.ServiceProvider.GetService<Repositories.ILocalSettingRepository>()!;
            _memoryCache = App.ServiceProvider.GetService<IMemoryCache>()!;

            _connectionService.OnServiceChanged += ConnectionService_OnServiceChanged;
            _connectionService.OnServerChanged += ConnectionService_OnServerChanged;

            _messageService = App.ServiceProvider.GetService<Services.IMessageService>()!;

            _userManagerService = App.ServiceProvider.GetService<IUserManagerService>()!;

            _messageService.OnCollectionUpdated += MessageService_OnCollectionUpdated;

            // These values are set before InitializeComponent while nothing listens to
            // PropertyChanged. The bindings pick them up when DataContext is assigned.
            SelectedServer = _connectionService.Server;
            DaysLeft = _userManagerService.DaysLeft;

            Models.API.Account _account = _userManagerService.Account;

            IsTestAccount = _account.GroupCategory.Id == 2;

            // Calling the handler directly seeds the unread count, so the badge is right before
            // any collection update arrives.
            MessageService_OnCollectionUpdated();

            InitializeComponent();
            Instance = this;

            DataContext = this;

            // This must run after InitializeComponent, because the handler writes
            // Icon_Protocol.Fill, which exists only once the XAML has loaded.
            ConnectionService_OnServiceChanged(_connectionService.Service);
        }

        private void MessageService_OnCollectionUpdated()
        {
            // For example, three messages of which one is read give a count of 2, so HasMessages
            // becomes true and MessagesCount becomes 2.
            int count = _messageService.Messages.Count(m => !m.IsRead);
            HasMessages = count > 0;
            MessagesCount = count;
        }

        #endregion

        #region Private Methods

        private async void BtnMenu_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.HideCloseButton();
            MenuPage menuPage = new(this);
            await MainWindow.SlideViewAsync(menuPage, false);
        }

        private async void BtnSelectLocation_Click(object sender, RoutedEventArgs e)
        {
            ServerModalDialog dialog = new();
            await dialog.ShowDialogAsync(true, false);
        }

        private async void BtnSelectProtocol_Click(object sender, RoutedEventArgs e)
        {
            ProtocolModalDialog dialog = new();
            await dialog.ShowDialogAsync(true, false);
        }

        private void ConnectionService_OnServerChanged(Models.IServer server)
        {
            SelectedServer = server;
        }

        private void ConnectionService_OnServiceChanged(Services.IService service)
        {
            // ConnectionService may raise this from its sync timer or the hub; the page's elements
            // are only touched on the page's dispatcher.
            if (!Dispatcher.CheckAccess())
            {
                // The handler re-queues itself on the UI thread with the same service, and the
                // return keeps the off-thread call from touching elements.
                Dispatcher.BeginInvoke(() => ConnectionService_OnServiceChanged(service));
                return;
            }

            SelectedService = service;

            // The resource key is built from the service's Name, so each protocol needs a matching
            // Icon_Protocol_ brush resource.
            Brush? iconBrush = (Brush)TryFindResource($"Icon_Protocol_{service.Name}");
            // Cloning gives the page its own brush, so setting RelativeTransform does not alter
            // the shared resource. A frozen resource brush could not be modified in place, and
            // Clone returns a modifiable copy.
            iconBrush = iconBrush.Clone();
            iconBrush.RelativeTransform = new ScaleTransform(1, 1);
            Icon_Protocol.Fill = iconBrush;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter announces only
        /// itself.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string callerName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));

        private async void BtnMessages_Click(object sender, RoutedEventArgs e)
        {
            MessagesPage page = new();
            await MainWindow.SlideViewAsync(page, false);
        }

        private async void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            Models.API.ServiceInfo serviceInfo = _connectionService.Service.Info;

            if (serviceInfo.Description.HasValue())
            {
                // The async lambda runs as an Action, so the awaited dispatcher operation finishes
                // when the lambda reaches its first await. ConnectAsync therefore starts while the
                // status dialog is still open, rather than after it closes.
                await Dispatcher.BeginInvoke(new Action(async () =>
                {
                    ServiceStatusModalDialog serviceStatusDialog = new ServiceStatusModalDialog(serviceInfo);
                    await serviceStatusDialog.ShowDialogAsync(true, true);
                }));
            }

            await _connectionService.ConnectAsync();
        }

        #endregion

        #region Destructor

        /// <summary>
        /// This removes the connection and message service handlers so the services no longer
        /// call into this page.
        /// </summary>
        public void Dispose()
        {
            // Each removal mirrors a subscription made in the constructor. Otherwise the services
            // would keep this page alive and keep updating it.
            _connectionService.OnServiceChanged -= ConnectionService_OnServiceChanged;
            _connectionService.OnServerChanged -= ConnectionService_OnServerChanged;
            _messageService.OnCollectionUpdated -= MessageService_OnCollectionUpdated;
            Instance = null!;
        }

        #endregion

        private async void BtnRecharge_Click(object sender, RoutedEventArgs e)
        {
            // A test account (group category 2) opens the plans page in Purchase state, and every
            // other account opens it in Recharge state.
            PlansPageState state = IsTestAccount ? PlansPageState.Purchase : PlansPageState.Recharge;

            PlansPage page = new(this, state);
            await MainWindow.SlideViewAsync(page, false);
        }
    }
}
