// Shared by the Shadowsocks and v2rayN stand-ins (compiled into each): sets or turns off the Windows
// (WinINet) proxy of the current user and tells running programs that the setting changed.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

internal static class WinInetProxy
{
    private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
    private const int InternetOptionRefresh = 37;
    private const int InternetOptionSettingsChanged = 39;

    internal static void Set(string hostAndPort)
    {
        using (var key = Registry.CurrentUser.CreateSubKey(InternetSettings))
        {
            key.SetValue("ProxyServer", hostAndPort, RegistryValueKind.String);
            key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
        }
        NotifySettingsChanged();
    }

    internal static void Unset()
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
