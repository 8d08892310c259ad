// Stand-in for DotRas (Windows remote-access dialing): the dialer. Remote-access dialing is a Windows
// device API that this stand-in does not reach, so every dial completes, asynchronously and on the
// caller's synchronization context, as not connected with a RasDialException saying so.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DotRas
{
    public enum RasUpdateCredential
    {
        None,
        User,
    }

    public sealed class RasDialer : IDisposable
    {
        private const int RemoteAccessUnavailable = 711;

        private CancellationTokenSource _cancel;
        private bool _disposed;

        public event EventHandler<DialCompletedEventArgs> DialCompleted;

        public string EntryName { get; set; }

        public NetworkCredential Credentials { get; set; }

        public bool AllowUseStoredCredentials { get; set; }

        public RasUpdateCredential AutoUpdateCredentials { get; set; }

        public string PhoneBookPath { get; set; }

        /// <summary>Milliseconds a dial may take before it completes as timed out; 0 or less waits without limit.</summary>
        public int Timeout { get; set; } = System.Threading.Timeout.Infinite;

        public bool IsBusy => _cancel != null;

        public RasHandle DialAsync()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(RasDialer));
            if (IsBusy)
                throw new InvalidOperationException("A dial is already in progress.");
            if (string.IsNullOrEmpty(EntryName))
                throw new InvalidOperationException("No entry name was given.");

            var handle = new RasHandle();
            var cancel = new CancellationTokenSource();
            var context = SynchronizationContext.Current;
            _cancel = cancel;

            Task.Run(async () =>
            {
                Task<Exception> dial = Task.Run(Dial);
                bool timedOut;
                using (var wait = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token))
                {
                    timedOut = await Task.WhenAny(dial, Task.Delay(Timeout > 0 ? Timeout : System.Threading.Timeout.Infinite, wait.Token)) != dial && !cancel.IsCancellationRequested;
                    wait.Cancel();
                }
                Exception error = dial.IsCompleted ? dial.Result : null;
                var args = new DialCompletedEventArgs(
                    connected: !timedOut && !cancel.IsCancellationRequested && error == null,
                    timedOut: timedOut,
                    error: cancel.IsCancellationRequested ? null : error,
                    cancelled: cancel.IsCancellationRequested);

                if (context != null)
                    context.Post(_ => Complete(handle, cancel, args), null);
                else
                    Complete(handle, cancel, args);
            });

            return handle;
        }

        public void DialAsyncCancel()
        {
            _cancel?.Cancel();
        }

        public void Dispose()
        {
            DialAsyncCancel();
            _disposed = true;
        }

        // Dialing itself: gives the error that ended it, or null once connected.
        private static Exception Dial()
        {
            return new RasDialException(RemoteAccessUnavailable, "Remote access dialing is not available on this system.");
        }

        private void Complete(RasHandle handle, CancellationTokenSource cancel, DialCompletedEventArgs args)
        {
            if (_cancel == cancel)
                _cancel = null;

            if (args.Connected)
                RasConnection.Open(EntryName, handle);

            if (!_disposed)
                DialCompleted?.Invoke(this, args);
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
