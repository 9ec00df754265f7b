/*
 * Runs a one-shot System.Threading.Timer that onTick re-arms after each handler call, so the next
 * due time is counted from the end of a tick. Start creates the timer, Stop disposes it, and
 * Interval re-arms it when no tick is running. All of them share mLock with onTick, which sets
 * mIsTicking while the handler runs and re-arms only the timer instance it began with.
 */
using System;
using System.Threading;
using Print.Shared.Log;

namespace Print.Shared.Threading
{
    /// <summary>
    /// Raises OnElapsed on the thread pool every Interval milliseconds while running; ticks never
    /// overlap, and a new Interval takes effect at once, or from the end of a running tick.
    /// </summary>
    public sealed class ThreadPoolTimer
    {
        private readonly object mLock = new object();
        private readonly string mName;
        /// <summary>
        /// Null while stopped; IsRunning reads this, and onTick compares it against the instance it
        /// started with.
        /// </summary>
        private Timer mTimer;
        private double mInterval = 1000;
        /// <summary>
        /// True while OnElapsed runs, so Interval leaves re-arming to the end of that tick.
        /// </summary>
        private bool mIsTicking;

        public ThreadPoolTimer(string name)
        {
            mName = name;
        }

        public event EventHandler<TimerElapsedEventArgs> OnElapsed;

        public double Interval
        {
            get { return mInterval; }
            set
            {
                lock (mLock)
                {
                    mInterval = value;
                    // Changing the due time during a tick could fire a second callback alongside
                    // the running one, so the end of the tick re-arms with the new value instead.
                    if (!mIsTicking)
                        mTimer?.Change(dueTime(), Timeout.Infinite);
                }
            }
        }

        public bool IsRunning
        {
            get { lock (mLock) return mTimer != null; }
        }

        public void Start()
        {
            lock (mLock)
            {
                if (mTimer == null)
                    mTimer = new Timer(onTick, null, dueTime(), Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (mLock)
            {
                mTimer?.Dispose();
                mTimer = null;
            }
        }

        private long dueTime()
        {
            // A zero or negative Interval still gives a 1 ms delay, and a fraction such as 250.7
            // is cut to 250.
            return (long)Math.Max(1, mInterval);
        }

        private void onTick(object state)
        {
            Timer timer;
            lock (mLock)
            {
                timer = mTimer;
                // A callback that was already queued when Stop ran finds no timer and does
                // nothing.
                if (timer == null)
                    return;
                mIsTicking = true;
            }

            try
            {
                OnElapsed?.Invoke(this, new TimerElapsedEventArgs(DateTime.Now));
            }
            catch (Exception ex)
            {
                // A failing handler is only logged, so the re-arm below still happens and the
                // timer keeps running.
                Logger.Instance.Warn("Timer", mName, "handler failed", ex);
            }

            lock (mLock)
            {
                mIsTicking = false;
                // Re-arms only if the timer was not stopped, or stopped and restarted, during the
                // handler; a restarted timer was already armed by Start.
                if (ReferenceEquals(timer, mTimer))
                    mTimer.Change(dueTime(), Timeout.Infinite);
            }
        }
    }
}
