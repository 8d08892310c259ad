// Stand-in for the product's API server (a plain stand-in, not the real service): sign-in, sync,
// test accounts, sessions and live updates for the CalmeRel client, all from data.json, in memory.
//
// Run:  dotnet run --project stubs/ApiServer [--urls http://127.0.0.1:5080] [--ApiKey=...] [--DataFile=path]
//
// API (POST, text/plain body = EncryptAes(JSON request, ApiKey), reply = EncryptAes(JSON result)):
//   /v1/windows  /v1/windows/requestCaptcha  /v1/windows/requestTestAccount
//   /v1/windows/activeSessions  /v1/windows/terminate
// Hub: /hub?access_token=<token from a sign-in>; pushes OnMessageReceived, OnFlashMessageReceived,
//   OnLinkChanged, OnPlanChanged, OnSoftwareUpdateChanged (objects) and OnSettingChanged,
//   OnServerChanged, OnServiceChanged (one string: EncryptAes of the JSON).
//
// Admin routes (loopback callers only; body = JSON of the properties to set; each stores the change
// with UpdatedAt = now, so a later sync agrees, pushes it to every hub client and replies with
// the stored object as plain JSON):
//   POST /admin/push/message   {"Text":"Hello","Url":"https://example.com"}         a new inbox message
//   POST /admin/push/flash     {"Text":"Maintenance at 22:00","Url":null}          shown at once, not stored
//   POST /admin/push/server    {"OpenVPN":{"Id":101,"IsEnabled":false}}            keyed by service key
//        (OpenVPN, Cisco, ShadowSocks, Trojan, VPN); a known Id is updated, an unknown or missing Id
//        adds a server; "DeletedAt": true (any non-null value) deletes it, stamped now; null restores it
//   POST /admin/push/plan      {"Id":1,"UsdPrice":3.99}                            by Id, else new
//   POST /admin/push/link      {"KeyName":"SpeedTestLink","Url":"https://..."}     by Id, else KeyName
//   POST /admin/push/setting   {"Name":"PrimaryDns","Value":"9.9.9.9"}             by Name
//   POST /admin/push/service   {"Name":"Trojan","IsRecommended":true}              by Id, else Name
//   POST /admin/push/softwareUpdate {"Version":"1.1.0","Changelog":"..."}
// e.g. curl -X POST http://127.0.0.1:5080/admin/push/message -H 'Content-Type: application/json' \
//        -d '{"Text":"Hello","Url":"https://example.com"}'
using System.Net;
using System.Security.Cryptography;
using System.Text;
using ApiServer;
using CalmeRel.Utils;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");

var dataPath = builder.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var data = Json.Deserialize<DataFile>(File.ReadAllText(dataPath));
var apiKey = builder.Configuration["ApiKey"] ?? data.ApiKey
    ?? throw new InvalidDataException("No ApiKey in data.json or configuration.");
builder.Services.AddSignalR().AddNewtonsoftJsonProtocol(o => o.PayloadSerializerSettings = Json.CreateSettings());

var app = builder.Build();
var store = new Store(data, app.Logger);

// ---- API

app.MapPost("/v1/windows", (HttpContext http) =>
    Api<SignInRequest>(http, r => store.SignIn(r, CallerAddress(http))));
app.MapPost("/v1/windows/requestCaptcha", (HttpContext http) =>
    Api<CaptchaRequest>(http, store.RequestCaptcha));
app.MapPost("/v1/windows/requestTestAccount", (HttpContext http) =>
    Api<TestAccountRequest>(http, store.RequestTestAccount));
app.MapPost("/v1/windows/activeSessions", (HttpContext http) =>
    Api<ActiveSessionsRequest>(http, r => store.ActiveSessions(r.Username)));
app.MapPost("/v1/windows/terminate", (HttpContext http) =>
    Api<TerminateRequest>(http, r => { store.Terminate(r.SessionId); return new JObject(); }));   // {}

// Decrypts and parses the request (400 if that fails), runs the handler and writes its result
// encrypted. Anything the handler throws becomes a 500.
async Task Api<TRequest>(HttpContext http, Func<TRequest, object> handle) where TRequest : class
{
    using var reader = new StreamReader(http.Request.Body, Encoding.UTF8);
    var body = await reader.ReadToEndAsync();
    TRequest request;
    try
    {
        request = Json.Deserialize<TRequest>(DataProtection.DecryptAes(body.Trim(), apiKey));
    }
    catch (Exception e) when (e is FormatException or ArgumentException or CryptographicException or JsonException)
    {
        request = null;
    }
    if (request == null)
    {
        await Results.Text("The body could not be decrypted or parsed.\n", "text/plain", statusCode: 400).ExecuteAsync(http);
        return;
    }

    var reply = Json.Serialize(handle(request));
    await Results.Text(DataProtection.EncryptAes(reply, apiKey), "text/plain", Encoding.UTF8).ExecuteAsync(http);
}

static string CallerAddress(HttpContext http)
{
    var address = http.Connection.RemoteIpAddress;
    return address == null ? "" : (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
}

// ---- Hub: only tokens from a sign-in (query string access_token, or a Bearer header) get in.

app.Use(async (http, next) =>
{
    if (http.Request.Path.StartsWithSegments("/hub"))
    {
        string token = http.Request.Query["access_token"];
        var header = http.Request.Headers.Authorization.ToString();
        if (string.IsNullOrEmpty(token) && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            token = header["Bearer ".Length..].Trim();
        if (!store.IsValidToken(token))
        {
            http.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
    }
    await next();
});
app.MapHub<UpdatesHub>("/hub");

// ---- Admin routes (see the top of this file)

var admin = app.MapGroup("/admin/push").AddEndpointFilter(async (context, next) =>
{
    var address = context.HttpContext.Connection.RemoteIpAddress;
    return address != null && IPAddress.IsLoopback(address)
        ? await next(context)
        : Results.StatusCode(StatusCodes.Status403Forbidden);
});

admin.MapPost("/message", (HttpContext http, IHubContext<UpdatesHub> hub) =>
    Admin(http, body => store.AddMessage(body), m => hub.Clients.All.SendAsync("OnMessageReceived", m)));
admin.MapPost("/flash", (HttpContext http, IHubContext<UpdatesHub> hub) =>
    Admin(http, body => store.MakeFlashMessage(body), m => hub.Clients.All.SendAsync("OnFlashMessageReceived", m)));
admin.MapPost("/plan", (HttpContext http, IHubContext<UpdatesHub> hub) =>
    Admin(http, body => store.UpsertPlan(body), p => hub.Clients.All.SendAsync("OnPlanChanged", p)));
admin.MapPost("/link", (HttpContext http, IHubContext<UpdatesHub> hub) =>
    Admin(http, body => store.UpsertLink(body), l => hub.Clients.All.SendAsync("OnLinkChanged", l)));
admin.MapPost("/softwareUpdate", (HttpContext http, IHubContext<UpdatesHub> hub) =>
    Admin(http, body => store.UpdateSoftwareUpdate(body), u => hub.Clients.All.SendAsync("OnSoftwareUpdateChanged", u)));
admin.MapPost("/setting", (HttpContext http, IHubContext<UpdatesHub> hub) =>
    Admin(http, body => store.UpsertSetting(body), s => hub.Clients.All.SendAsync("OnSettingChanged", Encrypted(s))));
admin.MapPost("/service", (HttpContext http, IHubContext<UpdatesHub> hub) =>
    Admin(http, body => store.UpsertService(body), s => hub.Clients.All.SendAsync("OnServiceChanged", Encrypted(s))));
admin.MapPost("/server", (HttpContext http, IHubContext<UpdatesHub> hub) =>
    Admin(http, body =>
    {
        var (key, server) = store.UpsertServer(body);
        return new Dictionary<string, ServerBase> { [key] = server };   // {"OpenVPN": {...}}
    }, wrapped => hub.Clients.All.SendAsync("OnServerChanged", Encrypted(wrapped))));

// Parses the JSON body (400 if it is not an object or does not fit), stores, pushes, replies.
async Task<IResult> Admin<T>(HttpContext http, Func<JObject, T> change, Func<T, Task> push)
{
    using var reader = new StreamReader(http.Request.Body, Encoding.UTF8);
    T changed;
    try
    {
        var body = Json.Deserialize<JObject>(await reader.ReadToEndAsync())
            ?? throw new ArgumentException("Send a JSON object.");
        changed = change(body);
    }
    catch (Exception e) when (e is JsonException or ArgumentException or FormatException or InvalidCastException or InvalidDataException)
    {
        return Results.Text(e.Message + "\n", "text/plain", statusCode: 400);
    }
    await push(changed);
    return Results.Text(Json.Serialize(changed) + "\n", "application/json", Encoding.UTF8);
}

string Encrypted(object value) => DataProtection.EncryptAes(Json.Serialize(value), apiKey);

app.Run();
