// Stand-in for DotRas (Windows remote-access dialing): the dialer. Remote-access dialing is a Windows
// device API that this stand-in does not reach, so every dial completes, asynchronously and on the
// caller's synchronization context, as not connected with a RasDialException saying so.
using System;
using System.Net;
using System.Threading;

namespace DotRas
{
    public enum RasUpdateCredential
    {
        User,
    }

    public sealed class RasDialer : IDisposable
    {
        private const int RemoteAccessUnavailable = 711;

        private bool _cancelled;

        public event EventHandler<DialCompletedEventArgs> DialCompleted;

        public string EntryName { get; set; }

        public NetworkCredential Credentials { get; set; }

        public bool AllowUseStoredCredentials { get; set; }

        public RasUpdateCredential AutoUpdateCredentials { get; set; }

        public string PhoneBookPath { get; set; }

        /// <summary>
        /// Never read in this stub, unlike DotRas, whose dial times out after it; TimedOut here is
        /// always false.
        /// </summary>
        public int Timeout { get; set; }

        public bool IsBusy { get; private set; }

        public RasHandle DialAsync()
        {
            IsBusy = true;
            _cancelled = false;
            (SynchronizationContext.Current ?? new SynchronizationContext()).Post(_ =>
            {
                IsBusy = false;
                var error = _cancelled ? null : new RasDialException(RemoteAccessUnavailable, "Remote access dialing is not available on this system.");
                DialCompleted?.Invoke(this, new DialCompletedEventArgs(connected: false, timedOut: false, error: error, cancelled: _cancelled));
            }, null);

            return new RasHandle();
        }

        /// <summary>
        /// Only sets a flag; a completion that has not run yet then reports Cancelled with no
        /// Error.
        /// </summary>
        public void DialAsyncCancel()
        {
            _cancelled = true;
        }

        public void Dispose()
        {
        }
    }

    public class DialCompletedEventArgs : EventArgs
    {
        public DialCompletedEventArgs(bool connected, bool timedOut, Exception error, bool cancelled)
        {
            Connected = connected;
            TimedOut = timedOut;
            Error = error;
            Cancelled = cancelled;
        }

        public bool Connected { get; }

        public bool TimedOut { get; }

        public Exception Error { get; }

        public bool Cancelled { get; }
    }

    public class RasDialException : Exception
    {
        public RasDialException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
