// Stand-in for DotRas (Windows remote-access dialing): active connections and the watcher of their
// state. Every dial of this stand-in fails, so there are never active connections and the watcher
// never reports one.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DotRas
{
    public sealed class RasHandle
    {
    }

    public sealed class RasConnection
    {
        private RasConnection()
        {
        }

        public string EntryName { get; }

        public static ReadOnlyCollection<RasConnection> GetActiveConnections()
        {
            return new List<RasConnection>().AsReadOnly();
        }

        public void HangUp()
        {
        }
    }

    public sealed class RasConnectionWatcher : IDisposable
    {
#pragma warning disable CS0067 // no connection ever opens or closes
        public event EventHandler<RasConnectionEventArgs> Connected;

        public event EventHandler<RasConnectionEventArgs> Disconnected;
#pragma warning restore CS0067

        public RasHandle Handle { get; set; }

        public bool EnableRaisingEvents { get; set; }

        public void Dispose()
        {
        }
    }

    public class RasConnectionEventArgs : EventArgs
    {
    }
}
