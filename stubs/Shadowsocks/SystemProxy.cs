// Stand-in for Shadowsocks for Windows' system proxy helper (ShadowSocks.Controller.SystemProxy): sets
// or turns off the Windows (WinINet) proxy of the current user and tells running programs.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ShadowSocks.Controller
{
    public static class SystemProxy
    {
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const int InternetOptionRefresh = 37;
        private const int InternetOptionSettingsChanged = 39;

        public static void UnsetProxy()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(InternetSettings))
                key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
            NotifySettingsChanged();
        }

        internal static void SetProxy(string hostAndPort)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                key.SetValue("ProxyServer", hostAndPort, RegistryValueKind.String);
                key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
            }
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
