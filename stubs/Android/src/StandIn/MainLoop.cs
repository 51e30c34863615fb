// Stand-in: the phone's main (UI) thread. One queue of work on one thread that the host pumps: Forms
// code, Device timers, BeginInvokeOnMainThread and the continuations of async page code (through the
// SynchronizationContext installed on that thread) all run here, one at a time, as on Android's looper.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace StandIn
{
    public sealed class MainLoop : SynchronizationContext
    {
        private static readonly MainLoop instance = new MainLoop();
        private static readonly object gate = new object();
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static readonly List<Timer> timers = new List<Timer>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static long lastWork;
        private static bool workSinceIdle = true;

        private MainLoop()
        {
        }

        /// <summary>The main thread: the one that last called Attach (the host's, or a test's).</summary>
        public static Thread Thread { get; private set; }

        public static bool IsMainThread => Thread.CurrentThread == Thread;

        /// <summary>True while an animation ticker runs; the loop is not idle then.</summary>
        public static bool Animating { get; set; }

        /// <summary>Tells whether the app waits on the network (a request in flight); the loop is not idle then.</summary>
        public static Func<bool> Waiting { get; set; } = () => false;

        /// <summary>Runs each time the queue has emptied after work (Android's idle handlers): the screen syncs here.</summary>
        public static event Action Idle;

        /// <summary>Makes the calling thread the main thread and installs the loop's SynchronizationContext on it.
        /// The lifecycle calls, Forms.Init and the pumps call it; run them all on one thread.</summary>
        public static void Attach()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(instance);
        }

        /// <summary>Queues work for the main thread.</summary>
        public static void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                workSinceIdle = true;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the work now when on the main thread, else queues it.</summary>
        public static void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Post(action);
            }
        }

        /// <summary>Calls the callback on the main thread every interval for as long as it returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new Timer { Interval = interval.Ticks / TimeSpan.TicksPerMillisecond, Due = clock.ElapsedMilliseconds + interval.Ticks / TimeSpan.TicksPerMillisecond, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Pumps until the app is idle: nothing queued, no animation, no request in flight, and no new
        /// work for 100 ms; at most 30 s.</summary>
        public static void RunUntilIdle()
        {
            const long quietMs = 100;
            long end = clock.ElapsedMilliseconds + 30_000;
            lastWork = clock.ElapsedMilliseconds;
            Pump(() =>
            {
                if (Animating || Waiting())
                {
                    // The quiet time counts from when the animation or the request ends.
                    lastWork = clock.ElapsedMilliseconds;
                }
                return clock.ElapsedMilliseconds >= end || clock.ElapsedMilliseconds - lastWork >= quietMs;
            });
        }

        /// <summary>Pumps for the given time (the touchscreen's `wait`), running work and timers as they fall due.</summary>
        public static void Run(TimeSpan duration)
        {
            long end = clock.ElapsedMilliseconds + (long)duration.TotalMilliseconds;
            Pump(() => clock.ElapsedMilliseconds >= end);
        }

        private static void Pump(Func<bool> done)
        {
            Attach();
            // What the caller did before pumping (a tap, a lifecycle call) is work the idle handlers must see.
            workSinceIdle = true;
            while (true)
            {
                Action work = null;
                Timer due = null;
                lock (gate)
                {
                    if (queue.Count > 0)
                    {
                        work = queue.Dequeue();
                    }
                    else
                    {
                        long now = clock.ElapsedMilliseconds;
                        foreach (var timer in timers)
                        {
                            if (timer.Due <= now && (due == null || timer.Due < due.Due))
                            {
                                due = timer;
                            }
                        }
                        if (due == null && workSinceIdle)
                        {
                            workSinceIdle = false;
                            work = () => Idle?.Invoke();
                        }
                        else if (due == null)
                        {
                            if (done())
                            {
                                return;
                            }
                            long wait = 20;
                            foreach (var timer in timers)
                            {
                                wait = Math.Min(wait, Math.Max(1, timer.Due - now));
                            }
                            Monitor.Wait(gate, TimeSpan.FromMilliseconds(wait));
                            continue;
                        }
                    }
                }
                if (work != null)
                {
                    lastWork = clock.ElapsedMilliseconds;
                    Execute(work);
                }
                else
                {
                    bool again = false;
                    Execute(() => again = due.Callback());
                    lock (gate)
                    {
                        workSinceIdle = true;
                        if (again)
                        {
                            due.Due = clock.ElapsedMilliseconds + due.Interval;
                        }
                        else
                        {
                            timers.Remove(due);
                        }
                    }
                }
            }
        }

        private static void Execute(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                // An app crash on a phone: printed, and the loop goes on.
                Console.Error.WriteLine("main loop: " + e);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var finished = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        finished.Set();
                    }
                });
                finished.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        private class Timer
        {
            public long Interval;
            public long Due;
            public Func<bool> Callback;
        }
    }
}
