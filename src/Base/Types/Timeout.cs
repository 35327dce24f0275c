namespace Shared.Base.Types
{
    /// <summary>
    /// A polled timeout. Inactive reports timed out at once, ForceNeverTimeout never does, and
    /// Normal does once its period plus any added buffer has passed since it was armed, then
    /// re-arms itself, so a Normal timeout gates work to once a period.
    /// </summary>
    public class Timeout
    {
        public enum Behavior
        {
            Inactive,
            Normal,
            ForceNeverTimeout
        }

        private Time _armedAt;
        private TimePassed _buffer;

        public Timeout(TimePassed period, Behavior behavior)
        {
            Period = period;
            TimeoutBehavior = behavior;
            _armedAt = Time.GetTimeInSecondsSinceStart();
        }

        public Behavior TimeoutBehavior { get; set; }

        /// <summary>
        /// The wait of the current arming.
        /// </summary>
        protected TimePassed Period { get; set; }

        public bool HasTimedOut(Time currentTime)
        {
            switch (TimeoutBehavior)
            {
                case Behavior.Inactive:
                    return true;
                case Behavior.ForceNeverTimeout:
                    return false;
                default:
                    if (currentTime - _armedAt < Period + _buffer)
                    {
                        return false;
                    }

                    _armedAt = currentTime;
                    _buffer = default;
                    return true;
            }
        }

        /// <summary>
        /// Arms the timeout from currentTime; a buffer added before is dropped.
        /// </summary>
        public virtual void ActivateTimeout(Time currentTime, Behavior behavior)
        {
            _armedAt = currentTime;
            _buffer = default;
            TimeoutBehavior = behavior;
        }

        /// <summary>
        /// Lengthens the current wait by the given number of seconds.
        /// </summary>
        public void AddTimeoutBuffer(int seconds)
        {
            _buffer += (TimePassed)seconds;
        }
    }
}
