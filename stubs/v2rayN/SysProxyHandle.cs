// Stand-in for v2rayN's system proxy handler (v2rayN.Handler.SysProxyHandle): points the Windows
// (WinINet) proxy of the current user at the local HTTP inbound, or turns it off, and tells running
// programs that the setting changed.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using v2rayN.Mode;

namespace v2rayN.Handler
{
    public static class SysProxyHandle
    {
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const int InternetOptionRefresh = 37;
        private const int InternetOptionSettingsChanged = 39;

        public static void UpdateSysProxy(Config config, bool forceDisable)
        {
            if (forceDisable || config.sysProxyType == ESysProxyType.ForcedClear)
            {
                ResetIEProxy();
                return;
            }

            using (var key = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                key.SetValue("ProxyServer", "127.0.0.1:" + config.HttpPort, RegistryValueKind.String);
                key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
            }
            NotifySettingsChanged();
        }

        public static void ResetIEProxy()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(InternetSettings))
                key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
            NotifySettingsChanged();
        }

        private static void NotifySettingsChanged()
        {
            InternetSetOption(IntPtr.Zero, InternetOptionSettingsChanged, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, InternetOptionRefresh, IntPtr.Zero, 0);
        }

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr internet, int option, IntPtr buffer, int bufferLength);
    }
}
