// Stands in for Android's main (UI) thread and its looper: one dedicated thread that runs queued work in
// order, with a SynchronizationContext so that awaits on it come back to it. The phone stand-in and the
// tests drive it: Run (do something on the main thread and wait), Post, and WaitUntilIdle (let queued work
// and the work it queues settle).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.Host
{
    public static class MainLoop
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread thread;
        static bool busy;

        /// <summary>Raised (on the main thread) for an exception that escaped a queued action and that
        /// AndroidEnvironment.UnhandledExceptionRaiser's handlers did not mark handled.</summary>
        public static event Action<Exception> UnhandledException;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static Thread Thread { get { EnsureStarted(); return thread; } }

        static void EnsureStarted()
        {
            lock (gate)
            {
                if (thread != null) return;
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        public static void Post(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            EnsureStarted();
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is rethrown here.</summary>
        public static void Run(Action action)
        {
            if (IsMainThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>Waits until the queue is empty and nothing runs on the main thread, for at least
        /// <paramref name="quiet"/> in a row (work posted from other threads gets that long to arrive).
        /// Returns false when <paramref name="timeout"/> passes first.</summary>
        public static bool WaitUntilIdle(TimeSpan timeout, TimeSpan quiet = default)
        {
            if (IsMainThread) throw new InvalidOperationException("WaitUntilIdle is called from outside the main thread.");
            EnsureStarted();
            var deadline = DateTime.UtcNow + timeout;
            DateTime? idleSince = null;
            lock (gate)
            {
                while (true)
                {
                    var now = DateTime.UtcNow;
                    if (queue.Count == 0 && !busy)
                    {
                        idleSince ??= now;
                        if (now - idleSince.Value >= quiet) return true;
                    }
                    else idleSince = null;
                    if (now >= deadline) return false;
                    var wait = deadline - now;
                    var step = TimeSpan.FromMilliseconds(10);
                    Monitor.Wait(gate, wait < step ? wait : step);
                }
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
            while (true)
            {
                Action next;
                lock (gate)
                {
                    busy = false;
                    Monitor.PulseAll(gate);
                    while (queue.Count == 0) Monitor.Wait(gate);
                    next = queue.Dequeue();
                    busy = true;
                }
                try { next(); }
                catch (Exception ex) { Crash(ex); }
            }
        }

        static void Crash(Exception ex)
        {
            var args = new Android.Runtime.RaiseThrowableEventArgs(ex);
            try { Android.Runtime.AndroidEnvironment.Raise(args); } catch { }
            if (args.Handled) return;
            Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
            try { UnhandledException?.Invoke(ex); } catch { }
        }

        sealed class MainLoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
