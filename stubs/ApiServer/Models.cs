// Stand-in for the product's API server (a plain stand-in, not the real service).
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace ApiServer;

// The classes below mirror the client's (src/Models, src/Models/API, src/Libraries/Models/API):
// property names are the wire names. Objects held by the Store are never changed after they are
// stored; an update stores a changed copy (see Json.Merge), so a reply can be serialized outside
// the Store's lock.

/// <summary>Newtonsoft settings shared by the API, the hub and the data file.</summary>
public static class Json
{
    public static JsonSerializerSettings CreateSettings() => new()
    {
        // Default names (the classes' own), enums as integers, Versions as "1.0.0", dates in UTC.
        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        Converters = { new VersionConverter() },
    };

    public static readonly JsonSerializerSettings Settings = CreateSettings();

    public static string Serialize(object value) => JsonConvert.SerializeObject(value, Settings);

    public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

    /// <summary>
    /// A copy of existing (or a new object of the type when null) with the properties given in
    /// changes written over it; lists in changes replace lists, they are not appended to.
    /// </summary>
    public static object Merge(object existing, Type type, JObject changes)
    {
        var serializer = JsonSerializer.Create(Settings);
        serializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
        var copy = existing == null
            ? Activator.CreateInstance(type)
            : JObject.FromObject(existing, serializer).ToObject(type, serializer);
        using var reader = changes.CreateReader();
        serializer.Populate(reader, copy);
        return copy;
    }

    public static T Merge<T>(T existing, JObject changes) where T : class, new()
        => (T)Merge(existing, typeof(T), changes);
}

// ---- Requests (the anonymous objects of src/Controllers/ApiController.cs) ----

public class SignInRequest
{
    public string Username { get; set; }
    public string Password { get; set; }
    public string DeviceId { get; set; }
    public string DeviceOs { get; set; }
    public int Protocol { get; set; }
    public string Culture { get; set; }
    public string Version { get; set; }
    public DateTime? LastSyncDateTime { get; set; }
}

public class CaptchaRequest
{
    public string DeviceId { get; set; }
}

public class TestAccountRequest
{
    public string CaptchaId { get; set; }
    public string DeviceId { get; set; }
    public string Code { get; set; }
}

public class ActiveSessionsRequest
{
    public string Username { get; set; }
}

public class TerminateRequest
{
    public string SessionId { get; set; }
}

// ---- Replies ----

public enum AuthStatus { OK = 0, FirstUse = 1, Wrong = 2, Expired = 3, ExceededMultiLogin = 4, AuthServerError = 5 }

public enum TestAccountStatus
{
    OK, NotFoundOrExpired, IpConflict, InvalidCode, AlreadyTaken, Exceeded, AccountNotSetOnAuthServer, AuthServerError
}

public class ApiRootObject
{
    public Account Account { get; set; }
    /// <summary>Keys are service keys ("OpenVPN", "Cisco", ...); the client takes the type from the key.</summary>
    public Dictionary<string, List<ServerBase>> Servers { get; set; }
    public Dictionary<long, int> ServersSorts { get; set; }
    public List<ServiceInfo> Services { get; set; }
    public List<Link> Links { get; set; }
    public List<Plan> Plans { get; set; }
    public List<Setting> Settings { get; set; }
    public List<Message> Messages { get; set; }
    public List<Tag> Tags { get; set; }
    public SoftwareUpdate SoftwareUpdate { get; set; }
    public DateTime ServerTime { get; set; }
}

/// <summary>The client's Account carries camelCase names by attribute.</summary>
public class Account
{
    [JsonProperty("serverTime")] public DateTime ServerTime { get; set; }
    [JsonProperty("userID")] public int UserID { get; set; }
    [JsonProperty("userGroupCategoryId")] public int UserGroupCategoryId { get; set; }
    [JsonProperty("groupName")] public string GroupName { get; set; }
    [JsonProperty("groupCategory")] public GroupCategory GroupCategory { get; set; }
    [JsonProperty("status")] public AuthStatus Status { get; set; }
    [JsonProperty("expiryDate")] public DateTime? ExpiryDate { get; set; }
    [JsonProperty("firstLogin")] public DateTime FirstLogin { get; set; }
    [JsonProperty("multiLogin")] public int MultiLogin { get; set; }
    [JsonProperty("token")] public string Token { get; set; }
}

public class GroupCategory
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class ActiveSession
{
    public long Id { get; set; }
    public NamedItem Platform { get; set; }
    public NamedItem Language { get; set; }
    public string OperatingSystem { get; set; }
    public string ApplicationVersion { get; set; }
    public string IpAddress { get; set; }
    public DateTime StartDate { get; set; }

    [JsonIgnore] public string Username { get; set; }
    [JsonIgnore] public string DeviceId { get; set; }
}

/// <summary>Platform and Language of a session: {Id, Name}.</summary>
public class NamedItem
{
    public long Id { get; set; }
    public string Name { get; set; }
}

public class CaptchaSession
{
    public int Id { get; set; }
    /// <summary>Base64 of a BMP file.</summary>
    public string Data { get; set; }
}

public class TestAccount
{
    public TestAccountStatus Status { get; set; }
    public TestAccountCredentials Account { get; set; }
}

public class TestAccountCredentials
{
    public string Username { get; set; }
    public string Password { get; set; }
}

// ---- Data (data.json, the sync reply and the hub pushes) ----

public class ServerBase
{
    public long? Id { get; set; }
    public string Address { get; set; }
    /// <summary>ISO 3166 three-letter code, e.g. NLD.</summary>
    public string CountryCode { get; set; }
    public string DisplayName { get; set; }
    public string DisplayIp { get; set; }
    public string CityEnglishName { get; set; }
    public string CityPersianName { get; set; }
    public long ServiceId { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsHidden { get; set; }
    public int OrderIndex { get; set; }
    public bool UseMasterAccount { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime? DeletedAt { get; set; }
    public List<long> TagIds { get; set; } = new();
    /// <summary>Group category ids that may use the server (1 free, 2 test, ...).</summary>
    public List<long> Groups { get; set; } = new();
}

public class OpenVpnServer : ServerBase
{
    public string UdpProfile { get; set; }
    public string TcpProfile { get; set; }
}

public class CiscoServer : ServerBase
{
    /// <summary>Address is "host,sni".</summary>
    public long Port { get; set; }
}

public class VpnServer : ServerBase
{
    /// <summary>Protocol names, e.g. "IKEv2" (the client reads them as enum names).</summary>
    public List<string> Protocols { get; set; } = new();
}

public class ShadowSocksServer : ServerBase
{
    public int ServerPort { get; set; }
    public string Password { get; set; }
    public string Encryption { get; set; }
    public string PluginProgram { get; set; }
    public string PluginOptions { get; set; }
}

public class TrojanServer : ServerBase
{
    public int Port { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
}

public class ServiceInfo
{
    public long? Id { get; set; }
    /// <summary>The service key: "OpenVPN", "Cisco", "VPN", "ShadowSocks" or "Trojan".</summary>
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public string MasterUsername { get; set; }
    public string MasterPassword { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsRecommended { get; set; }
    public int OrderIndex { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

public class Link
{
    public long? Id { get; set; }
    public string KeyName { get; set; }
    /// <summary>Typed object on the client too; data.json uses plain strings.</summary>
    public object Name { get; set; }
    public string Url { get; set; }
    public int OrderIndex { get; set; }
    public bool DisplayOnMenu { get; set; }
    public bool IsHidden { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

public class Plan
{
    public long? Id { get; set; }
    public string Name { get; set; }
    public bool IsEnabled { get; set; } = true;
    public int Month { get; set; }
    public double PurchaseDiscountPercent { get; set; }
    public double RechargeDiscountPercent { get; set; }
    public decimal? UsdPrice { get; set; }
    public decimal? IrtPrice { get; set; }
    public string InternationalPurchaseUrl { get; set; }
    public string IranPurchaseUrl { get; set; }
    public string InternationalRechargeUrl { get; set; }
    public string IranRechargeUrl { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

public class Setting
{
    public long? Id { get; set; }
    public string Name { get; set; }
    /// <summary>Always text: the client casts it to string.</summary>
    public string Value { get; set; }
}

public class Message
{
    public long? Id { get; set; }
    public string Text { get; set; }
    public string Url { get; set; }
    public bool IsRead { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? ExpiryDate { get; set; }
}

public class Tag
{
    public long? Id { get; set; }
    public string KeyName { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
}

public class SoftwareUpdate
{
    public long? Id { get; set; }
    public string Url { get; set; }
    public long Size { get; set; }
    public Version Version { get; set; }
    public Version MinSupportedVersion { get; set; }
    public string Changelog { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>A user of data.json (or a test user made at run time). Never sent as is.</summary>
public class User
{
    public int UserID { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string GroupName { get; set; }
    public GroupCategory GroupCategory { get; set; }
    /// <summary>Expiry counted from start-up, so data.json stays valid (may be negative).</summary>
    public double? ExpiresInDays { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public int MultiLogin { get; set; }
    /// <summary>Null until the first successful sign-in, which then answers FirstUse.</summary>
    public DateTime? FirstLogin { get; set; }
}

/// <summary>The shape of data.json.</summary>
public class DataFile
{
    public string ApiKey { get; set; }
    public List<User> Users { get; set; } = new();
    public List<ServiceInfo> Services { get; set; } = new();
    /// <summary>Service key -> servers, read with the type that the key names.</summary>
    public Dictionary<string, JArray> Servers { get; set; } = new();
    public List<Tag> Tags { get; set; } = new();
    public List<Link> Links { get; set; } = new();
    public List<Plan> Plans { get; set; } = new();
    public List<Setting> Settings { get; set; } = new();
    public List<Message> Messages { get; set; } = new();
    public SoftwareUpdate SoftwareUpdate { get; set; }
}
