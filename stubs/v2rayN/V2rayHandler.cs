// Stand-in for v2rayN's core handler (v2rayN.Handler.V2rayHandler): starts the v2ray core from the
// application's Services\v2ray folder on a config file, and stops the process it started.
using System;
using System.Diagnostics;
using System.IO;
using v2rayN.Mode;

namespace v2rayN.Handler
{
    public class V2rayHandler
    {
        private string _coreName = "v2ray";
        private string _arguments = "run -c \"{0}\"";
        private Process _process;

        /// <summary>Chooses the core executable and its command line for the server's core type.</summary>
        public void SetCore(Config config, VmessItem item)
        {
            switch (item?.coreType ?? ECoreType.v2fly_v5)
            {
                case ECoreType.v2fly_v5:
                    _coreName = "v2ray";
                    _arguments = "run -c \"{0}\"";
                    break;
                // Only the v2fly v5 core runs in this stub, while v2rayN itself also runs other
                // cores such as Xray.
                default:
                    throw new NotSupportedException($"The core {item.coreType} is not supported.");
            }
        }

        public void V2rayStart(string configPath)
        {
            if (string.IsNullOrEmpty(configPath) || !File.Exists(configPath))
                throw new FileNotFoundException("The v2ray configuration file was not found.", configPath);

            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Services", "v2ray");
            string executable = Path.Combine(folder, _coreName + ".exe");
            if (!File.Exists(executable))
                throw new FileNotFoundException($"The v2ray core was not found at {executable}.", executable);

            V2rayStop();
            _process = Process.Start(new ProcessStartInfo(executable, string.Format(_arguments, Path.GetFullPath(configPath)))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                CreateNoWindow = true,
            });
            Global.processJob?.AddProcess(_process);
        }

        public void V2rayStop()
        {
            if (_process == null)
                return;
            ProcessKiller.Kill(_process);
            _process.Dispose();
            _process = null;
        }
    }
}
