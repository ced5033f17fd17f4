// Stand-in for Silverlight's dispatcher: one queue that the host pumps, and timers on a clock that
// the host advances (Storyboard durations and MediaElement positions run on it).
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly object gate = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<Timer> timers = new List<Timer>();
        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        private readonly DispatcherContext context;
        private long timerCount;

        internal static readonly Dispatcher Current = new Dispatcher();

        private Dispatcher()
        {
            this.context = new DispatcherContext(this);
        }

        /// <summary>The clock that timers run on; it moves only through Advance.</summary>
        public static TimeSpan Now { get; private set; }

        public void BeginInvoke(Action a)
        {
            lock (this.gate)
            {
                this.queue.Enqueue(a);
            }
            this.signal.Set();
        }

        internal Timer Schedule(TimeSpan delay, Action a)
        {
            Timer t = new Timer { Due = Now + delay, Order = Interlocked.Increment(ref this.timerCount), Action = a };
            lock (this.gate)
            {
                this.timers.Add(t);
            }
            return t;
        }

        internal void Cancel(Timer t)
        {
            lock (this.gate)
            {
                this.timers.Remove(t);
            }
        }

        /// <summary>Empties the queue and the timers and sets the clock to zero; makes this thread the UI thread.</summary>
        public static void Reset()
        {
            Dispatcher d = Current;
            lock (d.gate)
            {
                d.queue.Clear();
                d.timers.Clear();
            }
            Now = TimeSpan.Zero;
            SynchronizationContext.SetSynchronizationContext(d.context);
        }

        /// <summary>Runs queued work and due timers until nothing more comes (waiting for asynchronous operations in flight).</summary>
        public void Pump()
        {
            DateTime quietUntil = DateTime.UtcNow.AddMilliseconds(100);
            DateTime limit = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < limit)
            {
                Action a = this.Next(Now);
                if (a != null)
                {
                    Run(a);
                    quietUntil = DateTime.UtcNow.AddMilliseconds(100);
                }
                else if (this.context.Outstanding > 0 || DateTime.UtcNow < quietUntil)
                {
                    this.signal.WaitOne(10);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>Moves the clock forward, running each timer at its time.</summary>
        public void Advance(TimeSpan span)
        {
            TimeSpan end = Now + span;
            this.Pump();
            while (true)
            {
                Timer next;
                lock (this.gate)
                {
                    next = this.Earliest(end);
                }
                if (next == null)
                {
                    break;
                }
                if (next.Due > Now)
                {
                    Now = next.Due;
                }
                this.Pump();
            }
            Now = end;
            this.Pump();
        }

        private Action Next(TimeSpan now)
        {
            lock (this.gate)
            {
                if (this.queue.Count > 0)
                {
                    return this.queue.Dequeue();
                }
                Timer due = this.Earliest(now);
                if (due != null)
                {
                    this.timers.Remove(due);
                    return due.Action;
                }
            }
            return null;
        }

        /// <summary>The timer due first (in scheduling order among equals) at or before the limit; called under the lock.</summary>
        private Timer Earliest(TimeSpan limit)
        {
            Timer first = null;
            foreach (Timer t in this.timers)
            {
                if (t.Due <= limit && (first == null || t.Due < first.Due || (t.Due == first.Due && t.Order < first.Order)))
                {
                    first = t;
                }
            }
            return first;
        }

        /// <summary>An exception on the dispatcher goes to Application.UnhandledException, as in the plug-in.</summary>
        internal static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(ex);
                if (Application.Current != null)
                {
                    Application.Current.RaiseUnhandledException(args);
                }
                if (!args.Handled)
                {
                    throw;
                }
            }
        }

        internal class Timer
        {
            public TimeSpan Due;
            public long Order;
            public Action Action;
        }

        /// <summary>Posts to the dispatcher and counts operations in flight (WebClient's asynchronous calls).</summary>
        private class DispatcherContext : SynchronizationContext
        {
            private readonly Dispatcher owner;
            private int outstanding;

            public DispatcherContext(Dispatcher owner)
            {
                this.owner = owner;
            }

            public int Outstanding
            {
                get { return Volatile.Read(ref this.outstanding); }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                this.owner.BeginInvoke(delegate { d(state); });
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref this.outstanding);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref this.outstanding);
                this.owner.signal.Set();
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
