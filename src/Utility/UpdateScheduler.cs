/*
 * One-shot timer that raises Triggered after the interval. With AutoSchedule on, each firing
 * schedules the next, which gives a repeating cycle. Nothing fires until ScheduleNewUpdate is
 * called, and Reset cancels any pending timer.
 */
using System.Timers;

namespace Shared.Utility
{
    public class UpdateScheduler
    {
        public delegate void ScheduleTriggered();

        public event ScheduleTriggered Triggered;

        public bool AutoSchedule { get; set; }
        /// <summary>
        /// Passed straight to the timer's Interval, which counts milliseconds.
        /// </summary>
        private readonly int _interval;
        private readonly object _scheduleLock = new object();

        private Timer _timer;

        public UpdateScheduler(int interval, bool autoSchedule = true)
        {
            _interval = interval;
            AutoSchedule = autoSchedule;
        }

        public void Reset()
        {
            StopScheduledUpdate();
        }

        private void StopScheduledUpdate()
        {
            lock (_scheduleLock)
            {
                if (_timer == null)
                    return;

               // Detaching the handler stops the discarded timer from calling NotifyTriggered.
               _timer.Elapsed -= NotifyTriggered;
               _timer.Stop();
               _timer = null;
            }
        }

        public void ScheduleNewUpdate()
        {
            lock (_scheduleLock)
            {
                // C# locks are re-entrant, so calling StopScheduledUpdate while already holding
                // the same lock does not deadlock.
                StopScheduledUpdate();
                _timer = new Timer();
                _timer.Elapsed += NotifyTriggered;
                _timer.Interval = _interval;
                // AutoReset is off, so each timer fires once; any repetition comes from
                // NotifyTriggered.
                _timer.AutoReset = false;
                _timer.Enabled = true;
            }
        }

        private void NotifyTriggered(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // Handlers run on a timer thread before the reschedule, so the next interval starts
            // only after they return.
            Triggered?.Invoke();

            // AutoSchedule is read at each firing, so turning it off ends the cycle after the next
            // trigger.
            if (AutoSchedule)
                ScheduleNewUpdate();
        }
    }
}
