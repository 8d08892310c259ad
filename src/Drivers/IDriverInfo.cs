using System;

namespace CalmeRel.Drivers
{
    /// <summary>
    /// Network adapter driver info.
    /// </summary>
    public interface IDriverInfo
    {
        /// <summary>
        /// Describes one adapter driver. All members are read-only, and Version compares component
        /// by component.
        /// </summary>
        string InfFile { get; }

        /// <summary>
        /// Friendly name of the device.
        /// </summary>
        string Name { get; }

        string HardwareId { get; }

        /// <summary>
        /// Driver version.
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// Enables multi-node instances on a single device.
        /// </summary>
        bool MultipleNodesAllowed { get; }
    }
}
