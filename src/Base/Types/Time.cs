using System.Diagnostics;

namespace Shared.Base.Types
{
    /// <summary>
    /// A point on the process's monotonic clock, in seconds since the clock was first read.
    /// </summary>
    public readonly struct Time
    {
        /// <summary>
        /// One stopwatch shared by every Time, so values compare only within this process.
        /// </summary>
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public Time(double seconds)
        {
            Seconds = seconds;
        }

        public double Seconds { get; }

        public static Time GetTimeInSecondsSinceStart()
        {
            // Stopwatch time is monotonic, so changing the wall clock never moves it backwards.
            return new Time(Clock.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// A later time minus an earlier one gives a duration: 12.5s minus 10s is 2.5s.
        /// </summary>
        public static TimePassed operator -(Time later, Time earlier) => new TimePassed(later.Seconds - earlier.Seconds);
        public static Time operator +(Time time, TimePassed duration) => new Time(time.Seconds + duration.Seconds);
        public static bool operator <(Time left, Time right) => left.Seconds < right.Seconds;
        public static bool operator >(Time left, Time right) => left.Seconds > right.Seconds;

        public override string ToString() => $"{Seconds:0.###}s";
    }
}
