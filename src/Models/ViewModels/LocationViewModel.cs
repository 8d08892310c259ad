/*
 * Groups the servers of one country and keeps a filtered, observable view of them. The constructor
 * wraps each server in a ServerViewModel, marks the one that matches the selected id, and forwards
 * its selection and premium-click events. It stores each one in the private full list, and
 * FilterServers then rebuilds the public Servers collection from that list. The search, tag and
 * favorite filters combine with AND, while the tags within the tag filter combine with OR.
 */
using CalmeRel.Models.API;
using CalmeRel.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalmeRel.Models.ViewModels
{
    public class LocationViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<ServerViewModel> ServerSelectionChanged;
        public event Action PremiumServerClicked;




        public Country Country { get; set; }
        public ObservableCollection<ServerViewModel> Servers { get; set; }
        public int ServersCount { get; set; }



        /// <summary>
        /// Unfiltered master list; FilterServers refills Servers from it, so repeated filtering
        /// never loses servers.
        /// </summary>
        private List<ServerViewModel> _servers = new List<ServerViewModel>();
        
        
        private bool _zeroOrMoreThanOneServers;
        public bool ZeroOrMoreThanOneServers 
        {
            get { return _zeroOrMoreThanOneServers; }
            set
            {
                _zeroOrMoreThanOneServers = value;
                RaisePropertyChanged();
            }
        }

        private bool _isExpanded;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set {
                _isExpanded = value;
                RaisePropertyChanged();
            }
        }


        public LocationViewModel(Location location, long? selectedServerId) {

            Country = location.Country;

            Servers = new ObservableCollection<ServerViewModel>();

            foreach (var server in location.Servers)
            {
                var serverVm = new ServerViewModel(server);

                // The server is selected before the handlers are subscribed, so this initial
                // selection is not forwarded through ServerSelectionChanged; for a premium server
                // the setter ignores it.
                if (server.Id == selectedServerId)
                    serverVm.IsSelected = true;

                serverVm.SelectionChanged += ServerViewModel_SelectionChanged;
                serverVm.PremiumServerClicked += ServerViewModel_PremiumServerClicked;

                _servers.Add(serverVm);
            }

            // With no arguments the filter keeps every server.
            FilterServers();
        }

        private void ServerViewModel_PremiumServerClicked()
        {
            PremiumServerClicked?.Invoke();
        }

        private void ServerViewModel_SelectionChanged(ServerViewModel serverViewModel)
        {
            ServerSelectionChanged?.Invoke(serverViewModel);
        }

        public void FilterServers(string searchText = "", List<Tag> tags = null, bool filterFavorites = false)
        {
            var filteredServers = _servers.AsQueryable();

            if (searchText != string.Empty)
            {
                // When the text matches the country code or name, all servers stay; otherwise only
                // servers whose city name in the current language contains the text remain.
                if (Country.Code.ToLower().Contains(searchText) || Country.Name.ToLower().Contains(searchText))
                {

                }
                else
                {
                    filteredServers = filteredServers.Where(s => s.CityName.ToLower().Contains(searchText));
                }
            }


            if (tags != null && tags.Any())
            {
                // Starts from false so each Or adds one tag; selecting tags 3 and 7 keeps servers
                // that carry either of them.
                var predicate = PredicateBuilder.False<ServerViewModel>();

                foreach (var selectedTag in tags)
                {
                    predicate = predicate.Or(server => server.Tags.Any(serverTag => serverTag.Id == selectedTag.Id));
                }


                filteredServers = filteredServers.Where(predicate);
            }

            if (filterFavorites)
                filteredServers = filteredServers.Where(s => s.IsFavorited);

            var list = filteredServers.ToList();

            Servers.Clear();
            Servers.AddRange(list);
            ServersCount = Servers.Count;

            // ServersCount is a plain property, so its change is announced by hand.
            RaisePropertyChanged("ServersCount");

            // A count of 0 or 3 gives true; a count of exactly 1 gives false.
            ZeroOrMoreThanOneServers = ServersCount > 1 || ServersCount == 0;
        }


        public void RaisePropertyChanged([CallerMemberName]string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
