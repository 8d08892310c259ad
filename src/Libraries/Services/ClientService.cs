/*
 * Keeps the user's session with the API and its live push channel. SetCredentials stores the
 * login, and AuthenticateAndFetchDataAsync sends it, records the returned account and server time,
 * and writes servers, services, tags, messages, plans, settings, links and the software update
 * into the repositories inside one Context transaction. The first OK or FirstUse response starts a
 * five-minute timer that repeats that call, marks the user logged in and opens a SignalR hub; each
 * hub push updates one record and raises the matching event. If the hub closes while logged in,
 * ReconnectAsync repeats the fetch until it succeeds. LogoutAsync stops the timer, the hub and any
 * VPN connection and clears stored data, with UserLoginState keeping these paths apart.
 */
using CalmeRel.Controllers;
using CalmeRel.Converters;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using CalmeRel.Services;
using CalmeRel.Utils;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace CalmeRel.Libraries.Services
{
    public class ClientService : IClientService
    {
        /// <summary>
        /// Retries on any exception with no limit; only ReconnectAsync runs through it.
        /// </summary>
        private readonly AsyncRetryPolicy _connectionRetryPolicy;
        /// <summary>
        /// Null whenever no hub exists; ReInitializeHubConnectionAsync replaces it and
        /// StopAndDisposeConnectionAsync sets it back to null.
        /// </summary>
        private HubConnection _connection;
        private readonly IServerRepository _serverRepository;
        private readonly ILocalSettingRepository _localSettingRepository;
        private readonly IServerSettingRepository _serverSettingRepository;
        private readonly IServiceRepository _serviceRepository;
        private readonly IPlanRepository _planRepository;
        private readonly ILinkRepository _linkRepository;
        private readonly IThemeManagerService _themeManagerService;
        private readonly ITagRepository _tagRepository;
        private readonly IMessageRepository _messageRepository;
        private readonly ISoftwareUpdateRepository _softwareUpdateRepository;
        private readonly IApiController _apiController;
        private readonly IConnectionService _connectionService;
        private readonly IMessageService _messageService;
        private readonly IUserManagerService _userManagerService;
        private readonly IMemoryCache _memoryCache;
        /// <summary>
        /// Null when polling is stopped; StopRequestTimer disposes it and StartRequestTimer builds
        /// a new one.
        /// </summary>
        private Timer _requestTimer;

        /// <summary>
        /// Filled by SetCredentials and read by every fetch, so SetCredentials has to run before
        /// the first AuthenticateAndFetchDataAsync.
        /// </summary>
        private string _username;
        private string _password;
        /// <summary>
        /// Taken only from an OK or FirstUse account and captured by the hub's token provider when
        /// the hub is built.
        /// </summary>
        private string _accessToken { get; set; }

        public event Action OnLoggedIn;

        public event Action<Account, LogoutReason> OnLoggedOut;

        public event Action OnTerminated;

        public event Action<Plan> OnPlanChanged;

        public event Action<Link> OnLinkChanged;

        public event Action<IServer> OnServerChanged;

        public event Action<Setting> OnSettingChanged;

        public event Action<ServiceInfo> OnServiceChanged;

        public event Action<Message> OnMessageReceived;

        public event Action<Message> OnFlashMessageReceived;

        public event Action<SoftwareUpdate> OnSoftwareUpdateChanged;

        public Account UserAccount { get; private set; }

        /// <summary>
        /// Only LoggedIn() sets LoggedIn and only LogoutAsync sets LoggedOut; the reconnect, timer
        /// and logout paths all check it.
        /// </summary>
        public UserLoginStates UserLoginState { get; private set; } = UserLoginStates.LoggedOut;

        /// <summary>
        /// Every dependency comes from App.ServiceProvider rather than from constructor parameters.
        /// </summary>
        public ClientService()
        {
            _apiController = App.ServiceProvider.GetService<IApiController>();
            _serverRepository = App.ServiceProvider.GetService<IServerRepository>();
            _localSettingRepository = App.ServiceProvider.GetService<ILocalSettingRepository>();
            _serverSettingRepository = App.ServiceProvider.GetService<IServerSettingRepository>();
            _serviceRepository = App.ServiceProvider.GetService<IServiceRepository>();
            _planRepository = App.ServiceProvider.GetService<IPlanRepository>();
            _linkRepository = App.ServiceProvider.GetService<ILinkRepository>();
            _themeManagerService = App.ServiceProvider.GetService<IThemeManagerService>();
            _tagRepository = App.ServiceProvider.GetService<ITagRepository>();
            _messageRepository = App.ServiceProvider.GetService<IMessageRepository>();
            _memoryCache = App.ServiceProvider.GetService<IMemoryCache>();
            _connectionService = App.ServiceProvider.GetService<IConnectionService>();
            _messageService = App.ServiceProvider.GetService<IMessageService>();
            _userManagerService = App.ServiceProvider.GetService<IUserManagerService>();
            _softwareUpdateRepository = App.ServiceProvider.GetService<ISoftwareUpdateRepository>();

            // The wait grows with the attempt number: attempts 1 to 3 wait 1 s, 4 to 6 wait 5 s, 7
            // to 10 wait 10 s, 11 to 20 wait 20 s, and every later attempt waits 30 s.
            _connectionRetryPolicy = Policy.Handle<Exception>().WaitAndRetryForeverAsync((retryAttempt, context) =>
            {
                TimeSpan ts;
                if (retryAttempt <= 3)
                    ts = TimeSpan.FromSeconds(1);
                else if (retryAttempt <= 6)
                    ts = TimeSpan.FromSeconds(5);
                else if (retryAttempt <= 10)
                    ts = TimeSpan.FromSeconds(10);
                else if (retryAttempt <= 20)
                    ts = TimeSpan.FromSeconds(20);
                else ts = TimeSpan.FromSeconds(30);

                return ts;
            });
        }

        /// <summary>
        /// Can be called with no hub, in which case it does nothing. Closed is detached first, so
        /// stopping the hub here never starts a reconnect, and the named handlers are removed
        /// before the hub is stopped and disposed.
        /// </summary>
        public async Task StopAndDisposeConnectionAsync()
        {
            if (_connection == null)
                return;

            _connection.Closed -= Connection_Closed;
            _connection.Remove("OnMessageReceived");
            _connection.Remove("OnFlashMessageReceived");
            _connection.Remove("OnLinkChanged");
            _connection.Remove("OnPlanChanged");
            _connection.Remove("OnSoftwareUpdateChanged");
            _connection.Remove("OnSettingChanged");
            _connection.Remove("OnServerChanged");
            _connection.Remove("OnServiceChanged");

            // StopAsync runs only while the hub is active or trying to be; a hub already
            // Disconnected goes straight to disposal.
            if (_connection.State == HubConnectionState.Connected ||
                _connection.State == HubConnectionState.Connecting ||
                _connection.State == HubConnectionState.Reconnecting)
            {
                await _connection.StopAsync();
            }
            await _connection.DisposeAsync();

            _connection = null;
        }

        /// <summary>
        /// Each attempt runs the full fetch. An error, an unsuccessful or empty result, or
        /// AuthServerError throws so that the policy waits and tries again. A Wrong, Expired or
        /// ExceededMultiLogin account ends the loop with a logout instead.
        /// </summary>
        private async Task ReconnectAsync()
        {
            await _connectionRetryPolicy.ExecuteAsync(async () =>
            {
                var response = await AuthenticateAndFetchDataAsync();
                if (response.Error != null) throw response.Error;
                if (!response.IsSuccess || response.Result == null) throw new Exception();
                if (response.Result.Account.Status == IbsngAuthStatus.AuthServerError) throw new Exception();

                var account = response.Result.Account;

                // For Wrong and ExceededMultiLogin the fetch has already logged out, so this
                // second call only stops the timer and returns; Expired reaches the logout only
                // here, with AccountExpired.
                if (account.Status == IbsngAuthStatus.ExceededMultiLogin
                    || account.Status == IbsngAuthStatus.Expired
                    || account.Status == IbsngAuthStatus.Wrong)
                {
                    LogoutReason logoutReason;
                    switch (account.Status)
                    {
                        case IbsngAuthStatus.ExceededMultiLogin:
                            logoutReason = LogoutReason.MultiLoginExceeded;
                            break;

                        case IbsngAuthStatus.Expired:
                            logoutReason = LogoutReason.AccountExpired;
                            break;

                        default:
                            logoutReason = LogoutReason.WrongUsernamePassword;
                            break;
                    }
                    await LogoutAsync(logoutReason);
                    return;
                }
            });

        }

        /// <summary>
        /// Detaches itself first so one closed hub gets one handling. After a logout it does
        /// nothing; otherwise a successful fetch in ReconnectAsync sees the hub Disconnected and
        /// builds a new one.
        /// </summary>
        private async Task Connection_Closed(Exception exception)
        {
            _connection.Closed -= Connection_Closed;

            if (UserLoginState == UserLoginStates.LoggedOut)
                return;

            await ReconnectAsync();
        }

        /// <summary>
        /// Runs from AuthenticateAndFetchDataAsync only when the state was LoggedOut. It caches the
        /// credentials for GetUsername and similar readers and reinitializes the user, connection
        /// and message services before raising OnLoggedIn.
        /// </summary>
        public void LoggedIn()
        {
            UserLoginState = UserLoginStates.LoggedIn;

            _memoryCache.Set("Username", _username);
            _memoryCache.Set("Password", _password);

            _userManagerService.ReInitialize();
            _connectionService.InitializeServices();
            _messageService.ReInitialize();

            OnLoggedIn?.Invoke();
        }

        public async Task LogoutAsync(LogoutReason logoutReason = LogoutReason.UserAction)
        {
            // The timer stops before the state check, so even a repeated call ends polling.
            StopRequestTimer();

            if (UserLoginState == UserLoginStates.LoggedOut)
                return;

            // The state turns LoggedOut before the hub is torn down, so a Closed event raised in
            // the meantime returns without reconnecting.
            UserLoginState = UserLoginStates.LoggedOut;
            await StopAndDisposeConnectionAsync();

            // A live VPN connection is dropped, one being set up is canceled, and one already
            // closing is waited for, so no tunnel outlives the session.
            if (_connectionService.Progress == ConnectionProgress.Connected)
            {
                await _connectionService.DisconnectAsync(ConnectionDropReason.Unexpected);
            }
            else if (_connectionService.Progress == ConnectionProgress.Connecting)
            {
                await _connectionService.CancelAsync(CancelReason.Unexpected);
            }
            else if (_connectionService.Progress == ConnectionProgress.Canceling)
            {
                await _connectionService.WaitForCancelAsync();
            }
            else if (_connectionService.Progress == ConnectionProgress.Disconnecting)
            {
                await _connectionService.WaitForDisconnectAsync();
            }

            // Saved credentials are erased only when the user logged out; forced logouts keep
            // them. Both settings must already exist, because their Value is set without a null
            // check.
            if (logoutReason == LogoutReason.UserAction)
            {
                var usernameSetting = _localSettingRepository.FindByName<string>("Username");
                var passwordSetting = _localSettingRepository.FindByName<string>("Password");

                usernameSetting.Value = null;
                passwordSetting.Value = null;

                _localSettingRepository.Update(usernameSetting);
                _localSettingRepository.Update(passwordSetting);
            }

            var lastSyncDateTimeSetting = _localSettingRepository.FindByName<long?>("LastSyncDateTime");
            lastSyncDateTimeSetting.Value = null;
            _localSettingRepository.Update(lastSyncDateTimeSetting);

            // UserAccount must be non-null here. The cached credentials are removed only when the
            // group category id is 2; otherwise they stay in the memory cache.
            if (UserAccount.GroupCategory != null && UserAccount.GroupCategory.Id == 2)
            {
                _memoryCache.Remove("Username");
                _memoryCache.Remove("Password");
            }

            // Account, servers, services, messages and tags are deleted in one transaction.
            Context.BeginTrans();
            _userManagerService.ClearAccount();
            _serverRepository.DeleteAll(false);
            _serviceRepository.DeleteAll(false);
            _messageRepository.DeleteAll(false);
            _tagRepository.DeleteAll(false);
            Context.Commit();

            // UserAccount is not cleared, so subscribers receive the account that was just logged
            // out.
            OnLoggedOut?.Invoke(UserAccount, logoutReason);
        }

        /// <summary>
        /// Builds the hub connection on the API endpoint with the access token and starts it. A hub
        /// that can't start now is tried again at the next sync.
        /// </summary>
        private async Task ReInitializeHubConnectionAsync(string endpointUrl, string accessToken)
        {
            await StopAndDisposeConnectionAsync();

            // The hub URL is the response endpoint with "hub" appended, and the token provider
            // returns the token captured at build time.
            _connection = new HubConnectionBuilder()
                .WithUrl(Flurl.Url.Combine(endpointUrl, "hub"), options => options.AccessTokenProvider = () => Task.FromResult(accessToken))
                .AddNewtonsoftJsonProtocol()
                .Build();

            // Messages, links, plans and software updates arrive as typed objects, while settings,
            // servers and services arrive as strings that their handlers decrypt.
            _connection.On<Message>("OnMessageReceived", MessageReceived);
            _connection.On<Message>("OnFlashMessageReceived", message => OnFlashMessageReceived?.Invoke(message));
            _connection.On<Link>("OnLinkChanged", LinkChanged);
            _connection.On<Plan>("OnPlanChanged", PlanChanged);
            _connection.On<SoftwareUpdate>("OnSoftwareUpdateChanged", SoftwareUpdateChanged);
            _connection.On<string>("OnSettingChanged", SettingChanged);
            _connection.On<string>("OnServerChanged", ServerChanged);
            _connection.On<string>("OnServiceChanged", ServiceChanged);
            // Attached after the handlers, so only a hub built here triggers a reconnect when it
            // closes.
            _connection.Closed += Connection_Closed;

            try
            {
                await _connection.StartAsync();
            }
            catch (Exception)
            {
            }
        }

        private void SettingChanged(string data)
        {
            // The payload is AES-decrypted with Config.ApiKey before JSON parsing. Value is cast
            // to string, so a setting must carry a string or null.
            var decryptedSetting = DataProtection.DecryptAes(data, Config.ApiKey);
            var setting = JsonConvert.DeserializeObject<Setting>(decryptedSetting);
            _serverSettingRepository.InsertOrUpdate(setting.Name, (string)setting.Value);

            // The theme is reinitialized only when LightThemeTime or DarkThemeTime changes to a
            // non-empty value.
            if ((setting.Name == "LightThemeTime" || setting.Name == "DarkThemeTime") && !(setting.Value?.ToString()).IsNullOrEmpty())
            {
                _themeManagerService.Initialize();
            }

            OnSettingChanged?.Invoke(setting);
        }

        private void ServiceChanged(string data)
        {
            var decryptedService = DataProtection.DecryptAes(data, Config.ApiKey);
            var service = JsonConvert.DeserializeObject<ServiceInfo>(decryptedService);
            // Each push is wrapped in a one-element array because Sync takes a collection.
            _serviceRepository.Sync(new[] { service });

            OnServiceChanged?.Invoke(service);
        }

        private void ServerChanged(string data)
        {
            var decryptedServer = DataProtection.DecryptAes(data, Config.ApiKey);
            // JsonServerConverter is needed because Newtonsoft cannot create an interface type
            // like IServer without one.
            var server = JsonConvert.DeserializeObject<IServer>(decryptedServer, new JsonServerConverter());
            _serverRepository.Sync(new[] { server });

            OnServerChanged?.Invoke(server);
        }

        private void PlanChanged(Plan plan)
        {
            // Every push handler writes to its repository before raising its event, so subscribers
            // read the updated store.
            _planRepository.AddOrUpdate(plan);

            OnPlanChanged?.Invoke(plan);
        }

        private void LinkChanged(Link link)
        {
            _linkRepository.Sync(link);

            OnLinkChanged?.Invoke(link);
        }

        private void MessageReceived(Message message)
        {
            _messageRepository.Sync(new[] { message });

            OnMessageReceived?.Invoke(message);
        }

        private void SoftwareUpdateChanged(SoftwareUpdate softwareUpdate)
        {
            _softwareUpdateRepository.Sync(softwareUpdate);

            OnSoftwareUpdateChanged?.Invoke(softwareUpdate);
        }

        /// <summary>
        /// Only accounts whose status is OK or FirstUse get a stored token and credentials and
        /// start the timer. Plans, settings, links and the software update sync for every status.
        /// </summary>
        public async Task<ApiResponse<ApiRootObject>> AuthenticateAndFetchDataAsync()
        {
            // The setting holds server ticks from the last successful sync. When it is absent, the
            // API is sent a null last-sync time.
            var lastSyncDateTimeSetting = _localSettingRepository.FindByName<long>("LastSyncDateTime");
            DateTime? lastSyncDateTime = null;

            if (lastSyncDateTimeSetting != null)
                lastSyncDateTime = new DateTime(lastSyncDateTimeSetting.Value);

            var response = await _apiController.AuthenticateAndFetchDataAsync(_username, _password, lastSyncDateTime);
            // An error response is returned before any local state changes.
            if (response.Error != null)
                return response;

            var data = response.Result;

            var account = data.Account;
            // ServerTime is set before the sync because UserManagerService.ReInitialize computes
            // days left from ServerTime.DateTime.
            ServerTime.Initialize(data.ServerTime.Ticks);
            UserAccount = account;

            // Every repository write below, for every status, shares this transaction and the
            // commit at the end.
            Context.BeginTrans();
            if (account.Status == IbsngAuthStatus.OK || account.Status == IbsngAuthStatus.FirstUse)
            {
                _accessToken = account.Token;

                _userManagerService.Sync(account);
                _userManagerService.ReInitialize();
                _serverRepository.Sync(data.Servers);
                _serverRepository.SyncSorts(data.ServersSorts);
                _serviceRepository.Sync(data.Services.ToArray());
                _tagRepository.Sync(data.Tags);
                _messageRepository.Sync(data.Messages.ToArray());

                var usernameSetting = _localSettingRepository.FindByName<string>("Username");
                var passwordSetting = _localSettingRepository.FindByName<string>("Password");

                // The token goes into the memory cache and the credentials into local settings, so
                // a later start can sign in again.
                _memoryCache.Set("AccessToken", _accessToken);
                usernameSetting.Value = _username;
                passwordSetting.Value = _password;

                _localSettingRepository.Update(usernameSetting);
                _localSettingRepository.Update(passwordSetting);
                // Stores data.ServerTime.Ticks, which the next call turns back into a DateTime.
                _localSettingRepository.InsertOrUpdate("LastSyncDateTime", data.ServerTime.Ticks);

                // Only the first success after a logout starts the timer and marks the login;
                // timer polls and reconnects skip this.
                if (UserLoginState == UserLoginStates.LoggedOut)
                {
                    StartRequestTimer();
                    LoggedIn();
                }
            }

            else if (account.Status == IbsngAuthStatus.Expired)
            {
                // An expired account is refreshed for display, but it gets no token, no login and
                // no hub.
                _userManagerService.Sync(account);
                _userManagerService.ReInitialize();
            }

            else if (account.Status == IbsngAuthStatus.Wrong || account.Status == IbsngAuthStatus.ExceededMultiLogin)
            {
                // The open transaction is committed first and the logout awaited, so its own
                // transaction neither nests in this one nor races the commit below.
                Context.Commit();
                await LogoutAsync(account.Status == IbsngAuthStatus.ExceededMultiLogin ? LogoutReason.MultiLoginExceeded : LogoutReason.WrongUsernamePassword);
                Context.BeginTrans();
            }

            _planRepository.Sync(data.Plans.ToArray());
            _serverSettingRepository.Sync(data.Settings);
            _linkRepository.Sync(data.Links);
            _softwareUpdateRepository.Sync(data.SoftwareUpdate);
            Context.Commit();

            // The hub starts after the first sign-in of a login, and again once it has closed.
            if (UserLoginState == UserLoginStates.LoggedIn && (_connection == null || _connection.State == HubConnectionState.Disconnected))
                await ReInitializeHubConnectionAsync(response.Endpoint, _accessToken);

            return response;
        }

        /// <summary>
        /// Does nothing if a timer is already running. 5 minutes is 300000 ms, and the timer fires
        /// repeatedly until StopRequestTimer.
        /// </summary>
        private void StartRequestTimer()
        {
            if (_requestTimer != null && _requestTimer.Enabled)
                return;

            _requestTimer = new Timer(TimeSpan.FromMinutes(5).TotalMilliseconds);
            _requestTimer.Elapsed += RequestTimer_Elapsed;
            _requestTimer.Start();
        }

        /// <summary>
        /// An async void event handler; each tick runs the same fetch as a login, so a bad status
        /// found here logs out as well.
        /// </summary>
        private async void RequestTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            await AuthenticateAndFetchDataAsync();
        }

        private void StopRequestTimer()
        {
            if (_requestTimer != null)
            {
                // The handler is detached before disposal and the field set to null, so
                // StartRequestTimer will build a fresh timer.
                _requestTimer.Elapsed -= RequestTimer_Elapsed;
                _requestTimer.Enabled = false;
                _requestTimer.Stop();
                _requestTimer.Dispose();
                _requestTimer = null;
            }
        }

        /// <summary>
        /// Null becomes empty. The username is trimmed and lowercased, so " User1 " becomes
        /// "user1"; the password is kept exactly as given.
        /// </summary>
        public void SetCredentials(string username, string password)
        {
            if (username == null)
                username = string.Empty;
            if (password == null)
                password = string.Empty;

            _username = username.Trim().ToLower();
            _password = password;
        }
    }
}
