/*
 * Lists servers grouped by location inside a server-selection dialog, with search text, tag
 * filters and an all-or-favorites tab. The constructor resolves its services, builds tag view
 * models sorted by key name, builds location view models from the connection service's current
 * service, then binds to itself. Every filter change funnels into ApplyFilters, which narrows each
 * location's servers and then refills LocationItems. Picking a server sets it on the connection
 * service and closes the dialog, while a premium server closes it and opens an upgrade dialog.
 * When the connection service reinitializes, locations are rebuilt on the UI thread.
 */
using CalmeRel.Extensions;
using CalmeRel.Libraries.Services;
using CalmeRel.Models;
using CalmeRel.Models.ViewModels;
using CalmeRel.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CalmeRel.Utils;
using Extensions = CalmeRel.Extensions.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace CalmeRel.Views.UserControls
{
    /// <summary>
    /// Interaction logic for ServerListUserControl.xaml
    /// </summary>
    public partial class ServerListUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The host dialog: closed after a selection and used to slide to the tag descriptions
        /// view.
        /// </summary>
        ServerModalDialog? _serverModalDialog;
        private readonly ITagRepository _tagRepository;
        private readonly IConnectionService _connectionService;
        private readonly ILocalSettingRepository _localSettingRepository;
        private readonly IClientService _clientService;
        private readonly IUserManagerService _userManagerService;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ObservableCollection<TagViewModel> TagItems { get; set; }
        public ObservableCollection<LocationViewModel> LocationItems { get; set; }

        /// <summary>
        /// Computed on every read and not raised by tag changes themselves, so ApplyFilters raises
        /// it after each run.
        /// </summary>
        public int SelectedFiltersCount => TagItems.Count(t => t.IsSelected);
        public bool HasAnyFilters => SelectedFiltersCount > 0;
        public bool IsStandardAccount { get; set; }
        /// <summary>
        /// Always the opposite of IsStandardAccount; there is no separate flag.
        /// </summary>
        public bool IsTestAccount => !IsStandardAccount;

        /// <summary>
        /// Every location for the current service; LocationItems is the filtered subset shown in
        /// the list.
        /// </summary>
        List<LocationViewModel> _locations = new();

        public string SearchText {
            get => _searchText;
            set {
                _searchText = value;
                RaisePropertyChanged();
                // Every assignment reruns the whole filter.
                ApplyFilters();
            }
        }
        /// <summary>
        /// Starts empty, not null, because ApplyFilters lowercases it during construction, before
        /// any binding writes to it.
        /// </summary>
        string _searchText = string.Empty;

        /// <summary>
        /// False on the all-servers tab, true on the favorites tab.
        /// </summary>
        private bool _filterFavorites;
        public ServerListUserControl(ServerModalDialog serverModalDialog)
        {
            _serverModalDialog = serverModalDialog;
            _tagRepository = App.ServiceProvider.GetService<ITagRepository>()!;
            _connectionService = App.ServiceProvider.GetService<IConnectionService>()!;
            // The handler is removed when the dialog closes, so the connection service does not
            // keep the control reachable.
            _connectionService.OnReInitialized += ConnectionService_OnReInitialized;
            serverModalDialog.OnClosed += _ => _connectionService.OnReInitialized -= ConnectionService_OnReInitialized;
            _localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>()!;
            _clientService = App.ServiceProvider.GetService<IClientService>()!;
            _userManagerService = App.ServiceProvider.GetService<IUserManagerService>()!;

            var account = _userManagerService.Account;
            // Only group category id 1 counts as standard; any other id is treated as a test
            // account.
            IsStandardAccount = account.GroupCategory.Id == 1;

            TagItems = new ObservableCollection<TagViewModel>();
            LocationItems = new ObservableCollection<LocationViewModel>();

            // Tags are read and sorted once; later repository changes do not reach this list.
            var tags = _tagRepository.All().OrderBy(t => t.KeyName).ToList();
            foreach (var tag in tags)
            {
                var tagViewModel = new TagViewModel(tag);
                tagViewModel.SelectionChanged += Tag_SelectionChanged;
                TagItems.Add(tagViewModel);
            }
            // Runs before InitializeComponent, so LocationItems is already filled when the
            // bindings first read it.
            ReInitializeLocations();
            InitializeComponent();

            this.DataContext = this;
        }

        private void ConnectionService_OnReInitialized()
        {
            // Do not use await
            this.Dispatcher.BeginInvoke(() => {
                ReInitializeLocations();
            }, System.Windows.Threading.DispatcherPriority.DataBind);
        }

        public void ReInitializeLocations()
        {
            _locations.Clear();
            var locations = _connectionService.Service.Locations;
            foreach (var location in locations)
            {
                // Each location view model receives the current server's id along with its
                // location.
                var locationViewModel = new LocationViewModel(location, _connectionService.Server.Id);
                locationViewModel.ServerSelectionChanged += LocationViewModel_ServerSelectionChanged;
                locationViewModel.PremiumServerClicked += LocationViewModel_PremiumServerClicked;
                _locations.Add(locationViewModel);
            }

            ApplyFilters();
        }

        private async void LocationViewModel_PremiumServerClicked()
        {
            // The server dialog is closed before the premium dialog is shown, so the two are not
            // open together.
            _serverModalDialog!.Close();
            var premiumDialog = new WarningModalDialog(DialogTypes.PremiumAccount,
                title: "UpgradeToPremiumAccount",
                message: "PremiumAccountDescription");
            await premiumDialog.ShowDialogAsync();
        }

        private void LocationViewModel_ServerSelectionChanged(ServerViewModel serverViewModel)
        {
            _connectionService.SetServer(serverViewModel.Server);
            _serverModalDialog!.Close();
        }

        private void Tag_SelectionChanged(TagViewModel tagViewModel)
        {
            ApplyFilters();
        }

        private void ApplyFilters()
        {
            // Lowercased and trimmed once, so "  Ger " is matched as "ger".
            var searchText = SearchText.ToLower().Trim();
            var filterTagsSelected = TagItems.Where(t => t.IsSelected).Select(t => t.Tag).ToList();

            if (_locations.Count > 0)
            {
                foreach (var location in _locations)
                {
                    // Every run collapses all locations, so a filter change always leaves the list
                    // collapsed.
                    location.IsExpanded = false;
                    // FilterServers narrows each location's Servers in place, and the checks below
                    // read those narrowed lists.
                    location.FilterServers(searchText, filterTagsSelected, _filterFavorites);
                }
            }

            // Starting from False and OR-ing keeps a location if any condition holds, but the
            // Where on the next statement also requires servers, so a country name or code match
            // alone never keeps a location whose servers were all filtered out.
            var predicate = PredicateBuilder.False<LocationViewModel>();
            predicate = predicate.Or(s => s.Country.Name.ToLower().Contains(searchText));
            predicate = predicate.Or(s => s.Country.Code.ToLower().Contains(searchText));
            predicate = predicate.Or(s => s.Servers.Count > 0);

            // AsQueryable lets the expression built by PredicateBuilder be applied to the
            // in-memory list.
            var filtered = _locations.AsQueryable().Where(predicate).Where(l => l.Servers.Count > 0);

            // On the favorites tab a location stays only if at least one remaining server is
            // favorited.
            if (_filterFavorites) {
                filtered = filtered.Where(l => l.Servers.Any(s => s.IsFavorited));
            }

            var result = filtered.ToList();

            // The contents are replaced rather than the instance, so bindings keep pointing at the
            // same collection.
            LocationItems.Clear();
            LocationItems.AddRange(result);
            // Both counts derive from tag selection, so they are raised here by name.
            RaisePropertyChanged(nameof(SelectedFiltersCount));
            RaisePropertyChanged(nameof(HasAnyFilters));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void MoveCurrentTabIndicatorTo(RadioButton radioButton, bool animated = true)
        {
            if (!IsLoaded) return;
		}

		private void RadioAllServers_Checked(object sender, RoutedEventArgs e)
		{
            // Sets the mode before filtering so ApplyFilters sees the new tab.
            _filterFavorites = false;
            MoveCurrentTabIndicatorTo(sender as RadioButton);
            ApplyFilters();
        }

		private void RadioFavorites_Checked(object sender, RoutedEventArgs e)
		{
            _filterFavorites = true;
			MoveCurrentTabIndicatorTo(sender as RadioButton);
			ApplyFilters();
		}

		private void BtnFilterTags_Click(object sender, RoutedEventArgs e)
        {
            // Measuring with unlimited space and arranging at the desired size gives the popup
            // content a size before it opens.
            TagFilterPopupFrame.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
	        TagFilterPopupFrame.Arrange(new Rect(TagFilterPopupFrame.DesiredSize));
	        TagFilterPopup.PlacementTarget = BtnFilterTags;
            TagFilterPopup.Placement = PlacementMode.Left;
            // When SystemParameters.MenuDropAlignment is true the offset sign flips: a button 40
            // px wide gives HorizontalOffset -40 instead of 40.
            bool isRightToLeft = SystemParameters.MenuDropAlignment;
            double offset = BtnFilterTags.ActualWidth;

            if (isRightToLeft)
                offset *= -1;
            TagFilterPopup.HorizontalOffset = offset;
            TagFilterPopup.VerticalOffset = 50;

            UpdatePopupPosition();
            TagFilterPopup.IsOpen = true;
        }

        private void UpdatePopupPosition()
        {
            var offset = TagFilterPopup.HorizontalOffset;
            // Changing the offset to a different value and back forces the popup to recompute its
            // position; setting the same value alone would not.
            TagFilterPopup.HorizontalOffset = offset + 1;
            TagFilterPopup.HorizontalOffset = offset;
        }

        private void BtnClearTagFilters_Click(object sender, RoutedEventArgs e)
        {
            foreach (var tagItem in TagItems)
            {
                tagItem.SelectionChanged -= Tag_SelectionChanged; // don't need to apply filters repeatedly - just once below
                tagItem.IsSelected = false;
                tagItem.SelectionChanged += Tag_SelectionChanged;
            }

            // Filters run once for the whole batch instead of once per tag.
            ApplyFilters();
        }

        public void RaisePropertyChanged([CallerMemberName] string? callerName = "")
        {
            // CallerMemberName fills in the calling member, so a call from the SearchText setter
            // raises "SearchText".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName!));
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            // The expander's DataContext must be a LocationViewModel; any other type makes this
            // cast throw.
            var currentItem = (LocationViewModel)expander!.DataContext;
            foreach (var server in currentItem.Servers)
            {
                // Opening a location pings each of its servers.
                server.PingCommand.Execute(null);
            }

            // Collapses every other expanded location, so at most one stays open after this
            // handler.
            foreach (var item in LocationItems)
            {
                if (item == currentItem)
                {
                    continue;
                }

                if (item.IsExpanded)
                    item.IsExpanded = false;
            }
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hidden keeps the placeholder's layout space, so the box does not resize as the user
            // types.
            TxtSearchPlaceholder.Visibility = TxtSearch.Text == string.Empty
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        private async void BtnTagsDescriptions_Click(object sender, RoutedEventArgs e)
        {
            // Slides inside the same dialog, which is passed on to the new view.
            await _serverModalDialog!.SlideViewAsync(new TagDescriptionsUserControl(_serverModalDialog));
        }

        private void ServerItems_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true; //disable original scroll viewer scroll behavior

            // A new event is raised because the original is now handled; sending it to Scroller
            // makes the outer scroll viewer scroll instead of the inner list.
            var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            eventArg.Source = sender;

            Scroller.RaiseEvent(eventArg);
        }
    }
}
