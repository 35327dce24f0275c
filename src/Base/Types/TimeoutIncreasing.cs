namespace Shared.Base.Types
{
    /// <summary>
    /// A backoff timeout: each arming that follows a Normal one (a failed attempt) doubles the
    /// period up to the maximum; an arming after the timeout was made Inactive (a success) starts
    /// again from the initial period.
    /// </summary>
    public class TimeoutIncreasing : Timeout
    {
        private readonly TimePassed _initialPeriod;
        private readonly TimePassed _maximumPeriod;

        public TimeoutIncreasing(TimePassed initialPeriod, TimePassed maximumPeriod)
            : base(initialPeriod, Behavior.Inactive)
        {
            _initialPeriod = initialPeriod;
            _maximumPeriod = maximumPeriod;
        }

        public override void ActivateTimeout(Time currentTime, Behavior behavior)
        {
            if (TimeoutBehavior == Behavior.Normal)
            {
                var doubled = Period + Period;
                Period = doubled > _maximumPeriod ? _maximumPeriod : doubled;
            }
            else
            {
                Period = _initialPeriod;
            }

            base.ActivateTimeout(currentTime, behavior);
        }
    }
}
