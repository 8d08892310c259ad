// Stand-in for v2rayN's system proxy handler (v2rayN.Handler.SysProxyHandle): points the Windows
// (WinINet) proxy of the current user at the local HTTP inbound, or turns it off, through
// stubs/Shared/WinInetProxy.cs.
using v2rayN.Mode;

namespace v2rayN.Handler
{
    public static class SysProxyHandle
    {
        public static void UpdateSysProxy(Config config, bool forceDisable)
        {
            if (forceDisable)
                ResetIEProxy();
            else
                WinInetProxy.Set("127.0.0.1:" + config.HttpPort);
        }

        public static void ResetIEProxy() => WinInetProxy.Unset();
    }
}
