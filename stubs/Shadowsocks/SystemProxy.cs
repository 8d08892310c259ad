// Stand-in for Shadowsocks for Windows' system proxy helper (ShadowSocks.Controller.SystemProxy): sets
// or turns off the Windows (WinINet) proxy of the current user, through stubs/Shared/WinInetProxy.cs.
namespace ShadowSocks.Controller
{
    public static class SystemProxy
    {
        public static void UnsetProxy() => WinInetProxy.Unset();

        internal static void SetProxy(string hostAndPort) => WinInetProxy.Set(hostAndPort);
    }
}
