namespace Shared.Base.Types
{
    /// <summary>
    /// A duration in seconds; `(TimePassed)5d` is five seconds.
    /// </summary>
    public readonly struct TimePassed
    {
        public TimePassed(double seconds)
        {
            Seconds = seconds;
        }

        public double Seconds { get; }

        /// <summary>
        /// Explicit, so a bare double is never taken as a duration by accident.
        /// </summary>
        public static explicit operator TimePassed(double seconds) => new TimePassed(seconds);
        /// <summary>
        /// 2s plus 0.5s is 2.5s.
        /// </summary>
        public static TimePassed operator +(TimePassed left, TimePassed right) => new TimePassed(left.Seconds + right.Seconds);
        public static bool operator <(TimePassed left, TimePassed right) => left.Seconds < right.Seconds;
        public static bool operator >(TimePassed left, TimePassed right) => left.Seconds > right.Seconds;

        /// <summary>
        /// Rounds to milliseconds for display: 1.23456 shows as 1.235s.
        /// </summary>
        public override string ToString() => $"{Seconds:0.###}s";
    }
}
