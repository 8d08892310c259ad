// Stand-in for DeviceId.Windows (the Windows-only part of DeviceIdBuilder): OnWindows runs its action
// only on Windows, with a builder that adds components to the wrapped DeviceIdBuilder.
using System;

namespace DeviceId
{
    public class WindowsDeviceIdBuilder
    {
        internal WindowsDeviceIdBuilder(DeviceIdBuilder baseBuilder)
        {
            BaseBuilder = baseBuilder ?? throw new ArgumentNullException(nameof(baseBuilder));
        }

        internal DeviceIdBuilder BaseBuilder { get; }

        internal WindowsDeviceIdBuilder AddComponent(string name, IDeviceIdComponent component)
        {
            BaseBuilder.AddComponent(name, component);
            return this;
        }
    }

    public static class WindowsDeviceIdBuilderExtensions
    {
        public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilder)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                windowsBuilder?.Invoke(new WindowsDeviceIdBuilder(builder));
            return builder;
        }
    }
}
