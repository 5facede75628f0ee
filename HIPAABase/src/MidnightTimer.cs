/*
 * Arms a one-shot System.Threading.Timer for the next local midnight and re-arms it from its own
 * callback, so TimeReached is raised once per night on a thread-pool thread.
 */
using System;
using System.Threading;

namespace HIPAABase
{
    /// <summary>
    /// Once started, raises TimeReached at each midnight.
    /// </summary>
    public class MidnightTimer : IMidnightTimer
    {
        private Timer _timer;

        public event TimeReachedEventHandler TimeReached;

        public void Start()
        {
            this._timer = new Timer(this.Elapsed, null, DateTime.Today.AddDays(1) - DateTime.Now, Timeout.InfiniteTimeSpan);
        }

        private void Elapsed(object state)
        {
            // Re-armed before the event is raised, so time spent in handlers does not delay the
            // next firing.
            this._timer.Change(DateTime.Today.AddDays(1) - DateTime.Now, Timeout.InfiniteTimeSpan);
            this.TimeReached?.Invoke(DateTime.Now);
        }
    }
}
