namespace Shared.Base.Types
{
    /// <summary>
    /// A backoff timeout: an arming that follows a Normal wait that ran out (a retry after a
    /// failed attempt) doubles the period up to the maximum. An arming after the timeout was made
    /// Inactive keeps the period while the last retry is less than a period ago, so the answer
    /// polls of that retry keep its backoff; later (a success that held) it starts again from the
    /// initial period.
    /// </summary>
    public class TimeoutIncreasing : Timeout
    {
        private readonly TimePassed _initialPeriod;
        private readonly TimePassed _maximumPeriod;
        private Time _retriedAt;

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
                _retriedAt = currentTime;
            }
            else if (!(currentTime - _retriedAt < Period))
            {
                Period = _initialPeriod;
            }

            base.ActivateTimeout(currentTime, behavior);
        }
    }
}
