using System;
using System.Threading;
using Xamarin.Forms;

namespace Syrovex.Services
{
    /// <summary>
    /// One-shot delayed callback; Stop cancels any pending start by swapping in a fresh token
    /// source.
    /// </summary>
    public class Timer {
        CancellationTokenSource _cancellationTokenSource;
        readonly TimeSpan _timeSpan;
        readonly Action _callback;
        static Timer timer;

        /// <summary>
        /// The static instance is never assigned, so each call creates a new Timer with its own
        /// token source.
        /// </summary>
        public static Timer GetInstance(TimeSpan timeSpan, Action callback) {
            if (timer == null) {
                return new Timer(timeSpan, callback);
            }

            return timer;
        }

        private Timer(TimeSpan timeSpan, Action callback) {
            _timeSpan = timeSpan;
            _callback = callback;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void Start() {
            // Captures the current source so a later Stop cancels this pending tick even after
            // replacement.
            var cts = _cancellationTokenSource; // safe copy
            Device.StartTimer(_timeSpan, () => {
                if (cts.IsCancellationRequested)
                    return false;

                _callback.Invoke();
                // Returning false runs the callback once.
                return false; // or true for periodic behavior
            });
        }

        public void Stop() {
            // Swaps before cancelling so a Start after Stop uses an uncancelled source.
            var cts = Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource());
            cts.Cancel();
        }
    }
}
