/*
 * Fixed IDriverInfo for the TAP adapter, giving its INF path, name, hardware ID and version, and
 * allowing multiple nodes.
 */
using System;

namespace CalmeRel.Drivers;

public class TapDriver : IDriverInfo
{
    public string InfFile => "TAP\\OemVista.inf";

    public string Name => "TAP-Windows Adapter V9";

    public string HardwareId => "tap0901";

    public Version Version => new Version("9.0.0.21");

    public bool MultipleNodesAllowed => true;
}
