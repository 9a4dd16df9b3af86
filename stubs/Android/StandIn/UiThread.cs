// Stand-in machinery (no Android counterpart): the phone's UI thread, a message loop with a
// SynchronizationContext so that the app's awaits resume on it, as on Android's main looper.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace StandIn
{
    public static class UiThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;
        static int pending;

        /// <summary>The first exception the app left unhandled; it ends the run.</summary>
        public static Exception Crash { get; private set; }

        public static bool IsCurrent => Thread.CurrentThread == thread;

        public static void Start()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e)
                {
                    if (Crash == null) Crash = e;
                }
                finally { Interlocked.Decrement(ref pending); }
            }
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public static void PostDelayed(Action action, long ms)
        {
            if (ms <= 0) { Post(action); return; }
            Timer timer = null;
            timer = new Timer(_ => { timer.Dispose(); Post(action); }, null, ms, Timeout.Infinite);
        }

        /// <summary>Runs at once on the UI thread, else queues (Activity.RunOnUiThread).</summary>
        public static void Run(Action action)
        {
            if (IsCurrent) action();
            else Post(action);
        }

        /// <summary>Runs a function on the UI thread and waits for it (the phone's own commands).</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (IsCurrent) return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw error;
            return result;
        }

        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        /// <summary>Waits until the queue has drained (the work a command started has run).</summary>
        public static void Idle(int timeoutMs = 2000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (Volatile.Read(ref pending) > 0 && DateTime.UtcNow < end) Thread.Sleep(5);
        }

        sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => UiThread.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
