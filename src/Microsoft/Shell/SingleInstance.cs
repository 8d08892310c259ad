using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance of the application: the first holds a named mutex and listens on a named
    /// pipe; a later launch sends its arguments there, and the first instance passes them to
    /// SignalExternalCommandLineArgs on its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _mutex;
        private static string _pipeName;
        private static CancellationTokenSource _listening;
        // The elevated copy and a launch from Explorer run under the same user, so that user is
        // given access to the mutex and the pipe.
        private static readonly SecurityIdentifier _user = WindowsIdentity.GetCurrent().User;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            _pipeName = uniqueName + ":" + System.Environment.UserName;
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(new MutexAccessRule(_user, MutexRights.FullControl, AccessControlType.Allow));
            _mutex = new Mutex(true, _pipeName, out var firstInstance, mutexSecurity);

            // A restart starts this copy while the old one is still exiting, so it waits for the
            // old copy to let go of the mutex.
            if (!firstInstance && CalmeRel.Properties.Settings.Default.IsRestarting)
            {
                try
                {
                    firstInstance = _mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    firstInstance = true;
                }
            }

            if (firstInstance)
            {
                _listening = new CancellationTokenSource();
                Task.Run(() => ListenAsync(_listening.Token));
            }
            else
            {
                SignalFirstInstance(System.Environment.GetCommandLineArgs().Skip(1).ToList());
            }

            return firstInstance;
        }

        public static void Cleanup()
        {
            _listening?.Cancel();
            _mutex?.ReleaseMutex();
            _mutex?.Dispose();
            _mutex = null;
        }

        private static async Task ListenAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                var pipeSecurity = new PipeSecurity();
                pipeSecurity.AddAccessRule(new PipeAccessRule(_user, PipeAccessRights.FullControl, AccessControlType.Allow));
                using var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, pipeSecurity);
                try
                {
                    await server.WaitForConnectionAsync(ct);
                }
                catch (System.OperationCanceledException)
                {
                    return;
                }

                var args = new List<string>();
                using (var reader = new StreamReader(server))
                {
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                        args.Add(line);
                }

                var application = Application.Current;
                if (application != null)
                    await application.Dispatcher.BeginInvoke(() => ((TApplication)application).SignalExternalCommandLineArgs(args));
            }
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out);
                client.Connect(3000);
                using var writer = new StreamWriter(client);
                foreach (var arg in args)
                    writer.WriteLine(arg);
            }
            catch (System.Exception)
            {
                // The first instance is closing or not listening yet; the arguments are dropped.
            }
        }
    }
}
