// Part of the host's headless Xamarin.Forms platform (stands in for the Android main looper): the single UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Syrovex.Host
{
    /// <summary>
    /// The UI thread: runs posted work one item at a time and timers when due. It is the thread's
    /// SynchronizationContext, so awaits on it come back to it, and it counts the async void methods
    /// still running (command handlers, OnInitialized) to tell when the app is idle.
    /// </summary>
    public class HostDispatcher : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(DateTime Due, Action Action)> timers = new List<(DateTime, Action)>();
        readonly Thread thread;
        bool running;
        int operations;
        long ran;

        /// <summary>Called on the UI thread after each item, e.g. to see which page is shown.</summary>
        public event Action AfterEach;

        public HostDispatcher()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == thread;

        public void Post(Action action) => PostAfter(TimeSpan.Zero, action);

        public void PostAfter(TimeSpan delay, Action action)
        {
            lock (queue)
            {
                if (delay <= TimeSpan.Zero) queue.Enqueue(action); else timers.Add((DateTime.UtcNow + delay, action));
                Monitor.PulseAll(queue);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            lock (queue)
            {
                operations--;
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Runs the function on the UI thread and returns its result (or throws its exception).</summary>
        public T Run<T>(Func<T> func)
        {
            if (IsUiThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Run(Action action) => Run<object>(() => { action(); return null; });

        /// <summary>
        /// Waits (from another thread) until no work is queued or running and no async void method is
        /// still running, and this stays so for a short while. False when the timeout passes first.
        /// Timers and unawaited tasks are not counted.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (queue)
            {
                while (true)
                {
                    while (queue.Count > 0 || running || operations > 0)
                        if (!Monitor.Wait(queue, Remaining(end))) return false;
                    var before = ran;
                    Monitor.Wait(queue, 50);
                    if (ran == before && queue.Count == 0 && !running && operations == 0) return true;
                }
            }
        }

        static TimeSpan Remaining(DateTime end)
        {
            var left = end - DateTime.UtcNow;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (true)
                    {
                        var now = DateTime.UtcNow;
                        foreach (var t in timers.Where(t => t.Due <= now).OrderBy(t => t.Due).ToList())
                        {
                            timers.Remove(t);
                            queue.Enqueue(t.Action);
                        }
                        if (queue.Count > 0) break;
                        Monitor.Wait(queue, timers.Count == 0 ? Timeout.InfiniteTimeSpan : timers.Min(t => t.Due) - now);
                    }
                    next = queue.Dequeue();
                    running = true;
                }
                try
                {
                    next();
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    HeadlessPlatform.Error(e);
                }
                lock (queue)
                {
                    running = false;
                    ran++;
                    Monitor.PulseAll(queue);
                }
            }
        }
    }
}
