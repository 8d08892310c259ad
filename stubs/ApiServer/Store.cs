// Stand-in for the product's API server (a plain stand-in, not the real service).
using System.Globalization;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace ApiServer;

/// <summary>
/// All data, in memory: loaded from data.json at start-up, changed by sign-ins, test accounts and
/// the admin routes, lost on exit. Every public method that reads or changes it takes the one lock.
/// </summary>
public class Store
{
    /// <summary>Service key -> server class. The key is also the service's Name.</summary>
    public static readonly Dictionary<string, Type> ServerTypes = new()
    {
        ["OpenVPN"] = typeof(OpenVpnServer),
        ["Cisco"] = typeof(CiscoServer),
        ["ShadowSocks"] = typeof(ShadowSocksServer),
        ["Trojan"] = typeof(TrojanServer),
        ["VPN"] = typeof(VpnServer),
    };

    private static readonly TimeSpan CaptchaLifetime = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan TestAccountLifetime = TimeSpan.FromDays(3);
    private static readonly GroupCategory TestCategory = new() { Id = 2, Name = "Test" };

    private record ServerEntry(string Key, ServerBase Server);
    private record Captcha(string Code, string DeviceId, DateTime CreatedAt);

    private readonly object _gate = new();
    private readonly List<User> _users;
    private readonly List<ServiceInfo> _services;
    private readonly Dictionary<long, ServerEntry> _servers = new();
    private readonly List<Tag> _tags;
    private readonly List<Link> _links;
    private readonly List<Plan> _plans;
    private readonly List<Setting> _settings;
    private readonly List<Message> _messages;
    private SoftwareUpdate _softwareUpdate;

    private readonly List<ActiveSession> _sessions = new();
    private readonly Dictionary<string, long> _tokens = new();          // token -> session id
    private readonly Dictionary<int, Captcha> _captchas = new();
    private readonly HashSet<string> _devicesWithTestAccount = new(StringComparer.OrdinalIgnoreCase);
    private readonly ILogger _log;
    private long _lastSessionId;
    private int _lastCaptchaId;

    public Store(DataFile data, ILogger log)
    {
        _log = log;
        var now = DateTime.UtcNow;
        _users = data.Users;
        foreach (var user in _users.Where(u => u.ExpiresInDays.HasValue))
            user.ExpiryDate = now.AddDays(user.ExpiresInDays.Value);

        _services = data.Services;
        foreach (var (key, items) in data.Servers)
        {
            if (!ServerTypes.TryGetValue(key, out var type))
                throw new InvalidDataException($"data.json: unknown server key '{key}' (use one of {string.Join(", ", ServerTypes.Keys)}).");
            foreach (JObject item in items)
                AddServer(key, (ServerBase)Json.Merge(null, type, item));
        }

        _tags = data.Tags;
        _links = data.Links;
        _plans = data.Plans;
        _settings = data.Settings;
        _messages = data.Messages;
        _softwareUpdate = data.SoftwareUpdate;
    }

    // ---------------------------------------------------------------- v1/windows

    public ApiRootObject SignIn(SignInRequest request, string ipAddress)
    {
        lock (_gate)
        {
            var now = DateTime.UtcNow;
            var account = Authenticate(request, ipAddress, now);
            _log.LogInformation("Sign-in {Username} on device {DeviceId}: {Status}", request.Username, request.DeviceId, account.Status);
            var signedIn = account.Status is AuthStatus.OK or AuthStatus.FirstUse;
            var since = request.LastSyncDateTime;

            // Plans, links, settings and the update are public and always whole: the client
            // replaces those collections for every status. The rest goes to signed-in users only.
            return new ApiRootObject
            {
                Account = account,
                ServerTime = now,
                Servers = ServerList(signedIn ? since : null, signedIn),
                ServersSorts = signedIn
                    ? _servers.Values.Where(e => e.Server.DeletedAt == null).ToDictionary(e => e.Server.Id.Value, e => e.Server.OrderIndex)
                    : new Dictionary<long, int>(),
                Services = signedIn ? _services.Where(s => ChangedSince(since, s.CreatedAt, s.UpdatedAt)).OrderBy(s => s.OrderIndex).ToList() : new(),
                Tags = signedIn ? _tags.Where(t => ChangedSince(since, t.CreatedAt, t.UpdatedAt)).ToList() : new(),
                Messages = signedIn
                    ? _messages.Where(m => ChangedSince(since, m.CreatedAt, null) && !(m.ExpiryDate <= now)).ToList()
                    : new(),
                Links = _links.OrderBy(l => l.OrderIndex).ToList(),
                Plans = _plans.OrderBy(p => p.Month).ToList(),
                Settings = _settings.ToList(),
                SoftwareUpdate = _softwareUpdate,
            };
        }
    }

    private Account Authenticate(SignInRequest request, string ipAddress, DateTime now)
    {
        var user = FindUser(request.Username);
        if (user == null || user.Password != request.Password)
            return new Account { Status = AuthStatus.Wrong, ServerTime = now };

        var account = new Account
        {
            ServerTime = now,
            UserID = user.UserID,
            UserGroupCategoryId = user.GroupCategory?.Id ?? 0,
            GroupName = user.GroupName,
            GroupCategory = user.GroupCategory,
            ExpiryDate = user.ExpiryDate,
            MultiLogin = user.MultiLogin,
            FirstLogin = user.FirstLogin ?? default,
        };

        var deviceId = request.DeviceId ?? "";
        if (user.ExpiryDate <= now)
            account.Status = AuthStatus.Expired;
        else if (SessionsOf(user.Username).Count(s => s.DeviceId != deviceId) >= user.MultiLogin)
            account.Status = AuthStatus.ExceededMultiLogin;
        else
        {
            account.Status = user.FirstLogin == null ? AuthStatus.FirstUse : AuthStatus.OK;
            user.FirstLogin ??= now;
            account.FirstLogin = user.FirstLogin.Value;
            account.Token = NewToken();
            var sessionId = RecordSession(user, request, deviceId, ipAddress, now);
            _tokens[account.Token] = sessionId;
        }
        return account;
    }

    /// <summary>One session per user and device; signing in again refreshes it.</summary>
    private long RecordSession(User user, SignInRequest request, string deviceId, string ipAddress, DateTime now)
    {
        var old = SessionsOf(user.Username).FirstOrDefault(s => s.DeviceId == deviceId);
        var session = new ActiveSession
        {
            Id = old?.Id ?? ++_lastSessionId,
            Username = user.Username,
            DeviceId = deviceId,
            Platform = new NamedItem { Id = 1, Name = "Windows" },
            Language = LanguageOf(request.Culture),
            OperatingSystem = request.DeviceOs,
            ApplicationVersion = request.Version,
            IpAddress = ipAddress,
            StartDate = old?.StartDate ?? now,
        };
        if (old != null) _sessions.Remove(old);
        _sessions.Add(session);
        return session.Id;
    }

    /// <summary>Ids follow the client's Languages enum: English 1, Persian 2.</summary>
    private static NamedItem LanguageOf(string culture)
    {
        var language = (culture ?? "").Split('-')[0].ToLowerInvariant();
        return language switch
        {
            "en" => new NamedItem { Id = 1, Name = "English" },
            "fa" => new NamedItem { Id = 2, Name = "Persian" },
            _ => new NamedItem { Id = 0, Name = string.IsNullOrEmpty(culture) ? "Unknown" : culture },
        };
    }

    /// <summary>
    /// Servers by service key. A full sync (since null) leaves deleted servers out; a sync since a
    /// time sends what was created, updated or deleted after it (deleted ones with DeletedAt set).
    /// </summary>
    private Dictionary<string, List<ServerBase>> ServerList(DateTime? since, bool include)
    {
        bool Wanted(ServerBase s) => s.DeletedAt == null
            ? ChangedSince(since, s.CreatedAt, s.UpdatedAt)
            : since != null && s.DeletedAt > since;

        return ServerTypes.Keys.ToDictionary(key => key, key => include
            ? _servers.Values.Where(e => e.Key == key && Wanted(e.Server)).Select(e => e.Server).OrderBy(s => s.OrderIndex).ToList()
            : new List<ServerBase>());
    }

    private static bool ChangedSince(DateTime? since, DateTime? createdAt, DateTime? updatedAt)
        => since == null || createdAt > since || updatedAt > since;

    // ---------------------------------------------------------------- captcha and test accounts

    public CaptchaSession RequestCaptcha(CaptchaRequest request)
    {
        var code = RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");
        var image = CaptchaImage.Draw(code);
        lock (_gate)
        {
            var now = DateTime.UtcNow;
            foreach (var old in _captchas.Where(c => now - c.Value.CreatedAt > CaptchaLifetime).ToList())
                _captchas.Remove(old.Key);

            var id = ++_lastCaptchaId;
            _captchas[id] = new Captcha(code, request.DeviceId ?? "", now);
            // Logged so the stand-in can be tried without reading the picture.
            _log.LogInformation("Captcha {Id} for device {DeviceId}: {Code}", id, request.DeviceId, code);
            return new CaptchaSession { Id = id, Data = Convert.ToBase64String(image) };
        }
    }

    public TestAccount RequestTestAccount(TestAccountRequest request)
    {
        lock (_gate)
        {
            var now = DateTime.UtcNow;
            var deviceId = request.DeviceId ?? "";
            // A captcha belongs to the device that asked for it and is used once, right or wrong.
            if (!int.TryParse(request.CaptchaId, NumberStyles.None, CultureInfo.InvariantCulture, out var id)
                || !_captchas.Remove(id, out var captcha)
                || now - captcha.CreatedAt > CaptchaLifetime
                || captcha.DeviceId != deviceId)
                return new TestAccount { Status = TestAccountStatus.NotFoundOrExpired };

            if (request.Code?.Trim() != captcha.Code)
                return new TestAccount { Status = TestAccountStatus.InvalidCode };

            if (!_devicesWithTestAccount.Add(deviceId))
                return new TestAccount { Status = TestAccountStatus.AlreadyTaken };

            string username;
            do username = "test" + RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
            while (FindUser(username) != null);

            var user = new User
            {
                UserID = _users.Select(u => u.UserID).DefaultIfEmpty(0).Max() + 1,
                Username = username,
                Password = RandomNumberGenerator.GetString("abcdefghjkmnpqrstuvwxyz23456789", 8),
                GroupName = "Test",
                GroupCategory = TestCategory,
                ExpiryDate = now + TestAccountLifetime,
                MultiLogin = 1,
            };
            _users.Add(user);
            return new TestAccount
            {
                Status = TestAccountStatus.OK,
                Account = new TestAccountCredentials { Username = user.Username, Password = user.Password },
            };
        }
    }

    // ---------------------------------------------------------------- sessions and hub tokens

    public List<ActiveSession> ActiveSessions(string username)
    {
        lock (_gate)
            return SessionsOf(username).OrderBy(s => s.StartDate).ToList();
    }

    /// <summary>Ends the session; its tokens no longer open the hub.</summary>
    public void Terminate(string sessionId)
    {
        lock (_gate)
        {
            if (!long.TryParse(sessionId, NumberStyles.None, CultureInfo.InvariantCulture, out var id))
                return;
            _sessions.RemoveAll(s => s.Id == id);
            foreach (var token in _tokens.Where(t => t.Value == id).Select(t => t.Key).ToList())
                _tokens.Remove(token);
        }
    }

    public bool IsValidToken(string token)
    {
        lock (_gate)
            return !string.IsNullOrEmpty(token) && _tokens.ContainsKey(token);
    }

    private IEnumerable<ActiveSession> SessionsOf(string username)
        => _sessions.Where(s => string.Equals(s.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));

    private User FindUser(string username)
        => _users.FirstOrDefault(u => string.Equals(u.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));

    private static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));

    // ---------------------------------------------------------------- admin changes
    // Each takes the changed properties as JSON, stores an updated copy (or a new item) stamped
    // with the current time, and returns it for pushing.

    public Message AddMessage(JObject changes)
    {
        lock (_gate)
        {
            var message = Json.Merge<Message>(null, changes);
            message.Id = NextId(_messages.Select(m => m.Id));
            message.IsRead = false;
            message.CreatedAt = DateTime.UtcNow;
            _messages.Add(message);
            return message;
        }
    }

    /// <summary>A flash message is shown at once and not kept for later syncs.</summary>
    public Message MakeFlashMessage(JObject changes)
    {
        var message = Json.Merge<Message>(null, changes);
        message.Id ??= 0;
        message.CreatedAt = DateTime.UtcNow;
        return message;
    }

    /// <summary>
    /// changes is {"ServiceKey": {...server properties...}}. A known Id updates that server, an
    /// unknown or missing Id adds one. "DeletedAt": any non-null value deletes the server (stamped
    /// now), null brings it back.
    /// </summary>
    public (string Key, ServerBase Server) UpsertServer(JObject changes)
    {
        var properties = changes.Properties().ToList();
        if (properties.Count != 1 || !ServerTypes.TryGetValue(properties[0].Name, out var type) || properties[0].Value is not JObject fields)
            throw new ArgumentException($"Expected {{\"<service key>\": {{...server...}}}} with one of {string.Join(", ", ServerTypes.Keys)}.");
        var key = properties[0].Name;
        fields = (JObject)fields.DeepClone();
        var deletedAt = fields["DeletedAt"];
        fields.Remove("DeletedAt");

        lock (_gate)
        {
            var now = DateTime.UtcNow;
            var id = fields.Value<long?>("Id");
            ServerEntry old = null;
            if (id != null && _servers.TryGetValue(id.Value, out old) && old.Key != key)
                throw new ArgumentException($"Server {id} is a {old.Key} server.");

            var server = (ServerBase)Json.Merge(old?.Server, type, fields);
            server.UpdatedAt = now;
            if (old == null)
            {
                server.Id ??= NextId(_servers.Keys.Select(k => (long?)k));
                server.CreatedAt = now;
                if (fields["OrderIndex"] == null)
                    server.OrderIndex = _servers.Values.Select(e => e.Server.OrderIndex).DefaultIfEmpty(0).Max() + 1;
            }
            if (deletedAt != null)
                server.DeletedAt = deletedAt.Type == JTokenType.Null ? null : now;
            AddServer(key, server);
            return (key, server);
        }
    }

    public Plan UpsertPlan(JObject changes)
    {
        lock (_gate)
        {
            var id = changes.Value<long?>("Id");
            var old = _plans.FirstOrDefault(p => p.Id == id);
            var plan = Json.Merge(old, changes);
            plan.UpdatedAt = DateTime.UtcNow;
            if (old == null) plan.CreatedAt = plan.UpdatedAt;
            plan.Id ??= NextId(_plans.Select(p => p.Id));
            Replace(_plans, old, plan);
            return plan;
        }
    }

    /// <summary>Matched by Id, else by KeyName.</summary>
    public Link UpsertLink(JObject changes)
    {
        lock (_gate)
        {
            var id = changes.Value<long?>("Id");
            var keyName = changes.Value<string>("KeyName");
            var old = id != null ? _links.FirstOrDefault(l => l.Id == id) : _links.FirstOrDefault(l => l.KeyName == keyName);
            var link = Json.Merge(old, changes);
            link.UpdatedAt = DateTime.UtcNow;
            if (old == null) link.CreatedAt = link.UpdatedAt.Value;
            link.Id ??= NextId(_links.Select(l => l.Id));
            Replace(_links, old, link);
            return link;
        }
    }

    /// <summary>Matched by Name.</summary>
    public Setting UpsertSetting(JObject changes)
    {
        lock (_gate)
        {
            var name = changes.Value<string>("Name");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A setting needs a Name.");
            var old = _settings.FirstOrDefault(s => s.Name == name);
            var setting = Json.Merge(old, changes);
            setting.Id ??= NextId(_settings.Select(s => s.Id));
            Replace(_settings, old, setting);
            return setting;
        }
    }

    /// <summary>Matched by Id, else by Name.</summary>
    public ServiceInfo UpsertService(JObject changes)
    {
        lock (_gate)
        {
            var id = changes.Value<long?>("Id");
            var name = changes.Value<string>("Name");
            var old = id != null ? _services.FirstOrDefault(s => s.Id == id) : _services.FirstOrDefault(s => s.Name == name);
            var service = Json.Merge(old, changes);
            service.UpdatedAt = DateTime.UtcNow;
            if (old == null) service.CreatedAt = service.UpdatedAt.Value;
            service.Id ??= NextId(_services.Select(s => s.Id));
            Replace(_services, old, service);
            return service;
        }
    }

    public SoftwareUpdate UpdateSoftwareUpdate(JObject changes)
    {
        lock (_gate)
        {
            var update = Json.Merge(_softwareUpdate, changes);
            update.UpdatedAt = DateTime.UtcNow;
            if (_softwareUpdate == null) update.CreatedAt = update.UpdatedAt;
            update.Id ??= 1;
            _softwareUpdate = update;
            return update;
        }
    }

    // ---------------------------------------------------------------- helpers

    private void AddServer(string key, ServerBase server)
    {
        if (server.Id == null) throw new InvalidDataException($"A {key} server has no Id.");
        var service = _services.FirstOrDefault(s => s.Name == key)
            ?? throw new InvalidDataException($"No service named '{key}' for server {server.Id}.");
        server.ServiceId = service.Id ?? 0;
        _servers[server.Id.Value] = new ServerEntry(key, server);
    }

    private static void Replace<T>(List<T> list, T old, T item) where T : class
    {
        var index = old == null ? -1 : list.IndexOf(old);
        if (index < 0) list.Add(item);
        else list[index] = item;
    }

    private static long NextId(IEnumerable<long?> ids) => (ids.Max() ?? 0) + 1;
}
