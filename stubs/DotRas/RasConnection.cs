// Stand-in for DotRas (Windows remote-access dialing): active connections and the watcher of their
// state. The active connections are those that a RasDialer of this process connected and that were
// not hung up since; the watcher reports those openings and hang-ups.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DotRas
{
    public sealed class RasHandle
    {
        internal RasHandle()
        {
        }
    }

    public sealed class RasConnection
    {
        private static readonly List<RasConnection> Active = new List<RasConnection>();

        internal static event Action<RasConnection, bool> StateChanged;

        private RasConnection(string entryName, RasHandle handle)
        {
            EntryName = entryName;
            Handle = handle;
        }

        public string EntryName { get; }

        internal RasHandle Handle { get; }

        public static ReadOnlyCollection<RasConnection> GetActiveConnections()
        {
            lock (Active)
                return new List<RasConnection>(Active).AsReadOnly();
        }

        public void HangUp()
        {
            bool removed;
            lock (Active)
                removed = Active.Remove(this);
            if (removed)
                StateChanged?.Invoke(this, false);
        }

        internal static void Open(string entryName, RasHandle handle)
        {
            var connection = new RasConnection(entryName, handle);
            lock (Active)
                Active.Add(connection);
            StateChanged?.Invoke(connection, true);
        }
    }

    public sealed class RasConnectionWatcher : IDisposable
    {
        private bool _enableRaisingEvents;

        public event EventHandler<RasConnectionEventArgs> Connected;

        public event EventHandler<RasConnectionEventArgs> Disconnected;

        /// <summary>The connection to watch; null watches every connection.</summary>
        public RasHandle Handle { get; set; }

        public bool EnableRaisingEvents
        {
            get => _enableRaisingEvents;
            set
            {
                if (value == _enableRaisingEvents)
                    return;
                _enableRaisingEvents = value;
                if (value)
                    RasConnection.StateChanged += OnStateChanged;
                else
                    RasConnection.StateChanged -= OnStateChanged;
            }
        }

        public void Dispose()
        {
            EnableRaisingEvents = false;
        }

        private void OnStateChanged(RasConnection connection, bool connected)
        {
            if (Handle != null && Handle != connection.Handle)
                return;
            (connected ? Connected : Disconnected)?.Invoke(this, new RasConnectionEventArgs());
        }
    }

    public class RasConnectionEventArgs : EventArgs
    {
    }
}
