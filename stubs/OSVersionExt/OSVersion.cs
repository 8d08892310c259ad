// Stand-in for the OSVersionExt library (OS name, bitness and version of the running system): the
// version comes from ntdll's RtlGetVersion on Windows, which unlike Environment.OSVersion is not capped
// at 6.2 for programs without a compatibility manifest, and from Environment.OSVersion elsewhere.
using System;
using System.Runtime.InteropServices;
using OSVersionExt;

namespace OSVersionExtension
{
    public enum OperatingSystem
    {
        Unknown,
        Windows7,
        Windows8,
        Windows81,
        Windows10,
        Windows11,
    }

    public static class OSVersion
    {
        public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

        public static VersionInfo GetOSVersion()
        {
            return new VersionInfo(ReadVersion());
        }

        public static OperatingSystem GetOperatingSystem()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return OperatingSystem.Unknown;

            Version v = ReadVersion();
            if (v.Major == 6 && v.Minor == 1) return OperatingSystem.Windows7;
            if (v.Major == 6 && v.Minor == 2) return OperatingSystem.Windows8;
            if (v.Major == 6 && v.Minor == 3) return OperatingSystem.Windows81;
            if (v.Major == 10 && v.Minor == 0) return v.Build >= 22000 ? OperatingSystem.Windows11 : OperatingSystem.Windows10;
            return OperatingSystem.Unknown;
        }

        private static Version ReadVersion()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                try
                {
                    var info = new OsVersionInfo { Size = Marshal.SizeOf(typeof(OsVersionInfo)) };
                    if (RtlGetVersion(ref info) == 0)
                        return new Version(info.Major, info.Minor, info.Build);
                }
                catch (DllNotFoundException) { }
                catch (EntryPointNotFoundException) { }
            }

            Version v = Environment.OSVersion.Version;
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0));
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OsVersionInfo
        {
            public int Size;
            public int Major;
            public int Minor;
            public int Build;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string ServicePack;
        }

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OsVersionInfo info);
    }
}

namespace OSVersionExt
{
    public class VersionInfo
    {
        public VersionInfo(Version version)
        {
            Version = version;
        }

        public Version Version { get; }
    }
}
