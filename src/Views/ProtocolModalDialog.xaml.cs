/*
 * A modal dialog that lists the connection service's services as protocol items ordered by
 * OrderIndex, with the current service preselected. Choosing an item switches the connection
 * service to it and closes the dialog. The status button closes this dialog and then opens a
 * status dialog for that service. The list is rebuilt whenever the connection service reports
 * re-initialization, and the subscription is removed when the dialog closes.
 */
using CalmeRel.Controls;
using CalmeRel.Libraries.Services;
using CalmeRel.Models.API;
using CalmeRel.Models.ViewModels;
using CalmeRel.Repositories;
using CalmeRel.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CalmeRel.Views
{
    /// <summary>
    /// Interaction logic for ProtocolModalDialog.xaml
    /// </summary>
    public partial class ProtocolModalDialog : ModalDialog
    {
        private readonly ILocalSettingRepository _localSettingRepository;
        private readonly IConnectionService _connectionService;
        private readonly IServiceRepository _serviceRepository;
        public ObservableCollection<ProtocolViewModel> ProtocolItems { get; set; }

        public ProtocolModalDialog()
        {
            _localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>()!;
            _serviceRepository = App.ServiceProvider.GetService<IServiceRepository>()!;

            _connectionService = App.ServiceProvider.GetService<IConnectionService>()!;
            _connectionService.OnReInitialized += ConnectionService_OnReInitialized;
            // Unsubscribing on close stops the long-lived connection service from calling
            // ReInitialize on a closed dialog.
            OnClosed += _ => _connectionService.OnReInitialized -= ConnectionService_OnReInitialized;

            ProtocolItems = new();
            // This can run before InitializeComponent because the list is filled in a later
            // dispatcher callback.
            ReInitialize();
            InitializeComponent();
            DataContext = this;
        }

        private void ConnectionService_OnReInitialized() => ReInitialize();

        private void ReInitialize()
        {
            // The query is lazy, so Services and the ordering are read inside the dispatcher
            // callback, not at the moment ReInitialize is called.
            var protocols = _connectionService.Services
                .Select(s => s.Info)
                .OrderBy(i => i.OrderIndex);
            // Posting at DataBind priority lets OnReInitialized be raised from any thread, while
            // ProtocolItems, which the view is bound to, changes only on the dialog's dispatcher.
            this.Dispatcher.BeginInvoke(() =>
            {
                ProtocolItems.Clear();
                foreach (var protocol in protocols)
                {
                    var protocolViewModel = new ProtocolViewModel(protocol);
                    if (protocol.Id == _connectionService.Service.Id)
                        protocolViewModel.IsSelected = true;
                    // The handler is attached after IsSelected is set, so the preselection does
                    // not switch the service or close the dialog.
                    protocolViewModel.SelectionChanged += ProtocolViewModel_SelectionChanged;
                    ProtocolItems.Add(protocolViewModel);
                }
            }, DispatcherPriority.DataBind);
        }


        private void ProtocolViewModel_SelectionChanged(ProtocolViewModel protocolViewModel)
        {
            _connectionService.SetService(protocolViewModel.ServiceInfo.Id);
            this.Close();
        }

        private void ModalDialog_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RadioProtocol_Checked(object sender, RoutedEventArgs e)
        {
        }

        private async void BtnServiceStatus_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The button's DataContext is the ProtocolViewModel of its list row.
            var protocolViewModel = (ProtocolViewModel)button!.DataContext;
            var serviceInfo = protocolViewModel.ServiceInfo;

            await this.CloseAsync();
            // The status dialog is queued on the dispatcher after this dialog has finished
            // closing.
            await Dispatcher.BeginInvoke(new Action(async () => {
                var serviceStatusDialog = new ServiceStatusModalDialog(serviceInfo);
                await serviceStatusDialog.ShowDialogAsync(true, true);
            })); 
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}
