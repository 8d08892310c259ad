// Stand-in for v2rayN's shared state (v2rayN.Global) and its process job: the job holds the core
// processes started while it is current and kills those still running when it is disposed.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace v2rayN
{
    public static class Global
    {
        public static Job processJob;

        /// <summary>True while the core is being (re)started.</summary>
        public static bool reloadV2ray;
    }

    public sealed class Job : IDisposable
    {
        private readonly List<Process> _processes = new List<Process>();

        internal void AddProcess(Process process)
        {
            lock (_processes)
                _processes.Add(process);
        }

        public void Dispose()
        {
            lock (_processes)
            {
                foreach (var process in _processes)
                    ProcessKiller.Kill(process);
                _processes.Clear();
            }
        }
    }
}
