// Shared by the Shadowsocks and v2rayN stand-ins (compiled into each): ends a process they started.
using System;
using System.ComponentModel;
using System.Diagnostics;

internal static class ProcessKiller
{
    // Kills the process unless it has ended or was disposed already.
    internal static void Kill(Process process)
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit(3000);
            }
        }
        catch (InvalidOperationException) { }
        catch (Win32Exception) { }
    }
}
