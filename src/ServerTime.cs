using System;
using System.Diagnostics;

namespace CalmeRel
{
    /// <summary>
    /// The server's clock (UTC) as of the last sync, moved on by the time elapsed since. Before the
    /// first sync it is the local UTC clock.
    /// </summary>
    public static class ServerTime
    {
        private static DateTime? _syncedTime;
        private static readonly Stopwatch SinceSync = new Stopwatch();

        public static DateTime DateTime => _syncedTime.HasValue ? _syncedTime.Value + SinceSync.Elapsed : DateTime.UtcNow;

        public static void Initialize(long ticks)
        {
            _syncedTime = new DateTime(ticks, DateTimeKind.Utc);
            SinceSync.Restart();
        }
    }
}
