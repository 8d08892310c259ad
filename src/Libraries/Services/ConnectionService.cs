/*
 * Builds the list of usable VPN services from the service, server and tag repositories, then picks
 * a service and server for the user. It forwards the chosen service's connection events.
 * ReInitializeServices rebuilds each service's locations for the current account. SetService and
 * SetServer make the selection, either directly or through the automatic fallbacks. Every
 * repository update triggers a rebuild. Service stays null until a rebuild or SetService selects
 * one, so the connect, cancel and wait calls depend on that having happened. On connect, the
 * chosen service and server ids are saved so later automatic selection can restore them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalmeRel.Services;
using CalmeRel.Repositories;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json.Linq;
using LiteDB;
using Flurl.Http;
using CalmeRel.Models;
using System.Security.Policy;
using CalmeRel.Models.API;
using System.Windows.Interop;
using System.Management.Automation.Language;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.AspNetCore.SignalR.Client;

namespace CalmeRel.Libraries.Services
{
    public class ConnectionService : IConnectionService
    {
        /// <summary>
        /// Every registered service, including those left out of Services because their repository
        /// record is missing or disabled or they have no visible servers.
        /// </summary>
        private readonly IEnumerable<IService> _allServices;
        private readonly IMemoryCache? _memoryCache;
        private readonly IServiceRepository _serviceRepository;
        private readonly IServerRepository _serverRepository;
        private readonly ILocalSettingRepository _localSettingRepository;
        private readonly ITagRepository _tagRepository;
        private IUserManagerService _userManagerService;

        /// <summary>
        /// The selected service, null until the first SetService call; its progress, connect,
        /// cancel and disconnect events are relayed through this class.
        /// </summary>
        public IService Service { get; private set; }

        /// <summary>
        /// The last server passed to SetServer; it survives rebuilds so SetServerAutomatically can
        /// pick it again by Id.
        /// </summary>
        public IServer Server { get; private set; }

        public event Action OnReInitialized;
        /// <summary>
        /// Derived only in Service_OnProgressChanged: Busy for Canceling, Connecting, Disconnecting
        /// and Connected, Idle for any other progress.
        /// </summary>
        public ConnectionStates State { get; private set; }
        public event Action<IService> OnServiceChanged;
        public event Action<IServer> OnServerChanged;
        public event Action<ConnectionStates> OnStateChanged;
        public event Action<ConnectionProgress> OnProgressChanged;
        public event Action OnConnected;
        public event Action<ConnectionDropReason> OnDisconnected;
        public event Action<CancelReason, string> OnCanceled;

        public ConnectionProgress Progress { get; private set; }

        /// <summary>
        /// The same list instance is cleared and refilled by each rebuild rather than replaced.
        /// </summary>
        public List<IService> Services { get; private set; }

        /// <summary>
        /// Subscribes to both repositories' OnCollectionUpdated, so any change to services or
        /// servers rebuilds the list; no service is chosen here.
        /// </summary>
        public ConnectionService(IEnumerable<IService> services, IMemoryCache? memoryCache, IServiceRepository serviceRepository, IServerRepository serverRepository, ILocalSettingRepository localSettingRepository, ITagRepository tagRepository, IUserManagerService userManagerService)
        {
            _allServices = services;
            _memoryCache = memoryCache;
            _localSettingRepository = localSettingRepository;
            _serviceRepository = serviceRepository;
            _serverRepository = serverRepository;
            _tagRepository = tagRepository;
            _userManagerService = userManagerService;
            _serverRepository.OnCollectionUpdated += ServerRepository_OnCollectionUpdated;
            _serviceRepository.OnCollectionUpdated += ServiceRepository_OnCollectionUpdated;
            this.Services = new List<IService>();
            State = ConnectionStates.Idle;
            Progress = ConnectionProgress.Disconnected;
        }

        /// <summary>
        /// Awaits each registered service in turn, including ones not in Services, so a failure
        /// stops the loop before later services.
        /// </summary>
        public async Task ForceDisconnectAllServicesAsync()
        {
            foreach (IService service in _allServices)
            {
                await service.ForceDisconnectAsync();
            }
        }

        public void InitializeServices()
        {
            ReInitializeServices();
        }

        /// <summary>
        /// ProtocolSelectionType LastConnected looks up the stored service id, and Recommended
        /// takes the lowest-OrderIndex recommended service. Any other mode, or no match, falls back
        /// to the lowest OrderIndex overall. Services must be non-empty because First throws on an
        /// empty list; the rebuild checks this before calling.
        /// </summary>
        private void SetServiceAutomatically()
        {
            var protocolSelectionTypeSetting = _localSettingRepository.FindByName<int>("ProtocolSelectionType");

            var protocolSelectionOption = (ProtocolSelectionTypes)protocolSelectionTypeSetting.Value;



            var orderedServices = Services.OrderBy(s => s.Info.OrderIndex);

            IService service = null;

            if (protocolSelectionOption == ProtocolSelectionTypes.LastConnected)
            {
                var lastConnectedServiceId = _localSettingRepository.FindByName<long>("LastConnectedServiceId").Value;
                service = Services.FirstOrDefault(s => s.Id == lastConnectedServiceId);
            }
            else if (protocolSelectionOption == ProtocolSelectionTypes.Recommended)
            {
                service = orderedServices.FirstOrDefault(s => s.Info.IsRecommended);
            }

            //  no eligible service
            if (service == null)
            {
                // Example: Recommended mode, services with OrderIndex 3 and 1 and none
                // recommended, picks the one with index 1.
                service = orderedServices.First();
            }

            // SetService also picks a server, so no separate server call is needed here.
            SetService(service.Id);
        }

        /// <summary>
        /// Fallback chain: the current Server if still enabled and not hidden, then the stored
        /// LastConnectedServerId, then a random server in the location of the stored country code,
        /// then a random NLD server, then a random server from the location with the most servers.
        /// </summary>
        private void SetServerAutomatically()
        {
            // Only the first two steps use this IsEnabled and IsHidden filter; the later steps
            // draw from each location's server list directly.
            var allAvailableServers = Service.Locations.SelectMany(l => l.Servers).Where(s => s.IsEnabled).Where(s => !s.IsHidden);

            //  If the last connected server is still available, choose it
            if (Server != null)
            {
                var lastConnectedServer = allAvailableServers.FirstOrDefault(s => s.Id == Server.Id);
                if (lastConnectedServer != null)
                {
                    SetServer(lastConnectedServer);
                    return;
                }
            }

            // Try to get the last connected server from _localSettingRepository
            var lastConnectedServerId = _localSettingRepository.FindByName<long>("LastConnectedServerId").Value;

            var serverRepoLastConnected = allAvailableServers.FirstOrDefault(s => s.Id == lastConnectedServerId);
            if (serverRepoLastConnected != null)
            {
                SetServer(serverRepoLastConnected);
                return;
            }


            var lastConnectedServerCountryCode = _localSettingRepository.FindByName<string>("LastConnectedServerCountryCode").Value;

            if (!lastConnectedServerCountryCode.IsNullOrEmpty())
            {
                var lastConnectedLocation = Service.Locations.FirstOrDefault(l => l.Country.Code == lastConnectedServerCountryCode);
                if (lastConnectedLocation != null)
                {
                    // Locations built by ReInitializeServices always hold at least one server,
                    // since empty ones are dropped there.
                    var newServer = lastConnectedLocation.Servers.RandomElement();
                    SetServer(newServer);
                    return;
                }
            }




            // if NLD exists choose a random NLD Server
            var nldLocation = Service.Locations.FirstOrDefault(l => l.Country.Code == "NLD");
            if (nldLocation != null && nldLocation.Servers.Count > 0)
            {
                var nldServer = nldLocation.Servers.RandomElement();
                SetServer(nldServer);
                return;
            }



            // if NLD doesn't exist choose a random server from country with the most available servers
            var mostAvailableCountry = Service.Locations.Where(l => l.Servers.Count > 0).OrderByDescending(l => l.Servers.Count).FirstOrDefault();
            var serverMostAvailableCountry = mostAvailableCountry.Servers.RandomElement();

            SetServer(serverMostAvailableCountry);
        }

        private void ServiceRepository_OnCollectionUpdated()
        {
            ReInitializeServices();
        }

        private void ServerRepository_OnCollectionUpdated()
        {
            ReInitializeServices();
        }

        /// <summary>
        /// Clears Services and, for each registered service with an enabled repository record,
        /// groups its visible, undeleted servers by country into locations filtered for the current
        /// account. It then hands those locations to the service and reselects the service and
        /// server if needed.
        /// </summary>
        public void ReInitializeServices()
        {
            Services.Clear();

            var account = _userManagerService.Account;

            //  Verify that the account category is fre
            bool isFreeAccount = account.GroupCategory.Id == 1;

            // Country names always come from the English entries, whatever the interface language.
            // First throws if English is not among the available languages.
            var language = LanguageManager.AvailableLanguages.First(l => l.LanguageName == Languages.English);

            // Loaded once per rebuild and reused for every server's tag lookup.
            var tags = _tagRepository.All().ToList();
            foreach (IService service in _allServices)
            {
                var serviceInfo = _serviceRepository.FindById(service.Id);

                if (serviceInfo == null || !serviceInfo.IsEnabled) continue;

                var entities = _serverRepository.Query()
                    .Where(s => s.ServiceId == serviceInfo.Id)
                    .Where(s => s.IsHidden == false)
                    .Where(s => s.DeletedAt == null)
                    .OrderBy(s => s.OrderIndex)
                    .ToList();

                if (!entities.Any()) continue;

                var locations = new List<Location>();

                // Distinct keeps the first occurrence, so countries follow the OrderIndex order of
                // their first server.
                var countryCodes = entities.Select(s => s.CountryCode).Distinct();

                foreach (var countryCode in countryCodes)
                {
                    var servers = entities.Where(s => !s.IsHidden).Where(s => s.CountryCode == countryCode).OrderBy(s => s.OrderIndex);
                    var country = new CalmeRel.Models.Country()
                    {
                        Code = countryCode,
                        Name = (string)language.Entries[$"Country_{countryCode}"]
                    };

                    var location = new Location();


                    var availableServers = new List<IServer>();
                    foreach (var server in servers)
                    {
                        //  Verify that the free servers are only added for free accounts
                        if (isFreeAccount && !server.Groups.Contains(1))
                        {
                            continue;
                        }

                        // True only for accounts outside category 1 on servers whose Groups lack
                        // 2. A category-1 account therefore never sees a server marked premium.
                        server.IsPremiumServer = !isFreeAccount && !server.Groups.Contains(2);

                        // Replaced on every rebuild; tag ids with no matching tag record are
                        // dropped.
                        server.Tags = new List<Tag>();
                        foreach (var tagId in server.TagIds)
                        {
                            var tag = tags.FirstOrDefault(t => t.Id == tagId);
                            if (tag == null) continue;
                            server.Tags.Add(tag);
                        }

                        availableServers.Add(server);
                    }

                    // A country whose servers were all filtered out for this account gets no
                    // location.
                    if (!availableServers.Any()) continue;

                    location.Country = country;
                    location.Servers = availableServers;


                    locations.Add(location);
                }

                if (!locations.Any()) continue;

                // Example: A with 3 servers, B with 3 and C with 5 become C, A, B.
                locations = locations.OrderByDescending(l => l.Servers.Count).ThenBy(l => l.Country.Name).ToList();

                service.SetLocations(locations);
                service.SetInfo(serviceInfo);

                Services.Add(service);
            }

            //  if the service is null, or if the selected service is not in the list of services while idle, set service automatically.
            // Before the first sync has stored both servers and services there is nothing to choose.
            if (Services.Any() && (Service == null || (!Services.Any(s => s.Id == Service.Id) && State == ConnectionStates.Idle)))
            {
                SetServiceAutomatically();
            }

            // Runs only when idle so an active connection's server is not swapped. Because the
            // current Server is preferred, an earlier call through SetService usually gets the
            // same result.
            if (Service != null && State == ConnectionStates.Idle)
            {
                SetServerAutomatically();
            }

            // Raised after selection, so handlers see the rebuilt Services and the chosen Service
            // and Server.
            OnReInitialized?.Invoke();
        }

        /// <summary>
        /// Delegates to the selected service; Service must already be set.
        /// </summary>
        public async Task ConnectAsync()
        {
            await Service.ConnectAsync();
        }

        public async Task CancelAsync(CancelReason cancelReason)
        {
            // A service that can't cancel an attempt is ended instead.
            if (!Service.SupportsCancellation)
            {
                await Service.ForceDisconnectAsync();
                return;
            }

            await Service.CancelAsync(cancelReason);
        }

        /// <summary>
        /// Completes at once if Progress is already Disconnected. Otherwise it completes only when
        /// the service captured here raises OnDisconnected, and the one-shot handler removes itself
        /// on first firing.
        /// </summary>
        public Task WaitForDisconnectAsync()
        {
            var tcs = new TaskCompletionSource<bool>();

            if (Progress == ConnectionProgress.Disconnected)
                tcs.SetResult(true);
            else
            {
                // The handler is detached from the service it was attached to, even after a switch.
                var service = Service;
                Action<ConnectionDropReason> onComplete = null;
                onComplete = reason =>
                {
                    service.OnDisconnected -= onComplete;
                    tcs.SetResult(true);
                };

                service.OnDisconnected += onComplete;
            }

            return tcs.Task;
        }

        /// <summary>
        /// Same pattern as WaitForDisconnectAsync, keyed on Progress Canceled and the captured
        /// service's OnCanceled event.
        /// </summary>
        public Task WaitForCancelAsync()
        {
            var tcs = new TaskCompletionSource<bool>();

            if (Progress == ConnectionProgress.Canceled)
                tcs.SetResult(true);
            else
            {
                var service = Service;
                Action<CancelReason, string> onComplete = null;
                onComplete = (reason, errorMessage) =>
                {
                    service.OnCanceled -= onComplete;
                    tcs.SetResult(true);
                };
                service.OnCanceled += onComplete;
            }

            return tcs.Task;
        }

        /// <summary>
        /// The old service is unhooked before replacement so its events stop being relayed. First
        /// throws if serviceId, null included, matches nothing in Services. A new server is picked
        /// at the end.
        /// </summary>
        public void SetService(long? serviceId)
        {
            if (Service != null)
            {
                Service.OnProgressChanged -= Service_OnProgressChanged;
                Service.OnConnected -= Service_OnConnected;
                Service.OnCanceled -= Service_OnCanceled;
                Service.OnDisconnected -= Service_OnDisconnected;
            }

            Service = Services.First(s => s.Id == serviceId);

            Service.OnProgressChanged += Service_OnProgressChanged;
            Service.OnConnected += Service_OnConnected;
            Service.OnCanceled += Service_OnCanceled;
            Service.OnDisconnected += Service_OnDisconnected;

            OnServiceChanged?.Invoke(Service);

            SetServerAutomatically();
        }

        private void Service_OnDisconnected(ConnectionDropReason connectionDropReason)
        {
            OnDisconnected?.Invoke(connectionDropReason);
        }

        private void Service_OnCanceled(CancelReason cancelReason, string errorMessage)
        {
            OnCanceled?.Invoke(cancelReason, errorMessage);
        }

        /// <summary>
        /// Stores the service and server ids for later automatic selection. Server must be set and
        /// have an Id, since Id.Value is read.
        /// </summary>
        private void Service_OnConnected()
        {
            var lastConnectedServiceIdSetting = _localSettingRepository.FindByName<long>("LastConnectedServiceId");
            var lastConnectedServerIdSetting = _localSettingRepository.FindByName<long>("LastConnectedServerId");
            lastConnectedServiceIdSetting.Value = Service.Id;
            lastConnectedServerIdSetting.Value = Server.Id.Value;
            _localSettingRepository.Update(lastConnectedServiceIdSetting);
            _localSettingRepository.Update(lastConnectedServerIdSetting);

            OnConnected?.Invoke();
        }

        private void Service_OnProgressChanged(ConnectionProgress progress)
        {
            var busyProgress = new List<ConnectionProgress>() { ConnectionProgress.Canceling, ConnectionProgress.Connecting, ConnectionProgress.Disconnecting, ConnectionProgress.Connected };

            if (busyProgress.Contains(progress))
                State = ConnectionStates.Busy;
            else
                State = ConnectionStates.Idle;

            // OnStateChanged is raised before Progress is updated, so its handlers still read the
            // previous Progress. It fires on every progress event even when State did not change.
            OnStateChanged?.Invoke(State);
            Progress = progress;
            OnProgressChanged?.Invoke(progress);

        }

        /// <summary>
        /// The service receives the server before Server is recorded; Service must be set.
        /// </summary>
        public void SetServer(IServer server)
        {
            Service.SetServer(server);
            Server = server;

            OnServerChanged?.Invoke(server);
        }

        public async Task DisconnectAsync(ConnectionDropReason connectionDropReason)
        {
            await Service.DisconnectAsync(connectionDropReason);
        }
    }
}
