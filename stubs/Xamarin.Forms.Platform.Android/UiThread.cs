// Stand-in for the Android main looper (part of Xamarin.Forms.Platform.Android's world): the one
// UI thread, with a message queue and a SynchronizationContext so that posted work, timers and
// awaits in UI code all continue there.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Runs queued callbacks one at a time on a dedicated background thread. It counts the async
    /// void methods in flight (the SynchronizationContext is told when they start and finish), so
    /// the host can wait until the UI has nothing left to do. An exception that escapes a callback
    /// would end the app on a device; here it is kept and rethrown to the next caller of Run.
    /// </summary>
    sealed class UiThread : SynchronizationContext
    {
        static readonly Lazy<UiThread> main = new Lazy<UiThread>(() => new UiThread());

        public static UiThread Main => main.Value;

        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int operations;
        bool busy;
        Exception crash;

        UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state));
                Monitor.PulseAll(queue);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                }, null);
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted()
        {
            lock (queue)
                operations++;
        }

        public override void OperationCompleted()
        {
            lock (queue)
            {
                if (operations > 0)
                    operations--;
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>A new app starts with nothing in flight: the work the last one left waiting is gone.</summary>
        public void ForgetOperations()
        {
            lock (queue)
                operations = 0;
        }

        /// <summary>
        /// Waits until the queue is empty and no async void method is in flight, or until
        /// stopWaiting says to stop (for example because an alert waits for an answer).
        /// </summary>
        public bool WaitIdle(TimeSpan timeout, Func<bool> stopWaiting)
        {
            var end = DateTime.UtcNow + timeout;
            lock (queue)
            {
                while (queue.Count > 0 || busy || operations > 0)
                {
                    if (stopWaiting() && queue.Count == 0 && !busy)
                        return true;
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(queue, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                }
                return true;
            }
        }

        /// <summary>The exception that ended a UI callback since the last call, if any.</summary>
        public Exception TakeCrash()
        {
            lock (queue)
            {
                var e = crash;
                crash = null;
                return e;
            }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback callback, object state) item;
                lock (queue)
                {
                    busy = false;
                    Monitor.PulseAll(queue);
                    while (queue.Count == 0)
                        Monitor.Wait(queue);
                    item = queue.Dequeue();
                    busy = true;
                }
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    lock (queue)
                        crash = crash ?? e;
                }
            }
        }
    }
}
