// Stand-in for the product's API server (a plain stand-in, not the real service).
using Microsoft.AspNetCore.SignalR;

namespace ApiServer;

/// <summary>
/// The live-update hub at /hub. Clients only listen; the admin routes push through
/// IHubContext&lt;UpdatesHub&gt;. The access token is checked before a request reaches the hub
/// (see Program.cs).
/// </summary>
public class UpdatesHub : Hub
{
}
