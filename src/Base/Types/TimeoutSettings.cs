namespace Shared.Base.Types
{
    /// <summary>
    /// The client's loop, connection and retry periods. The values are fixed; nothing reads them
    /// from a file.
    /// </summary>
    public class TimeoutSettings
    {
        /// <summary>
        /// The sleep between two business logic passes, in milliseconds.
        /// </summary>
        public int LogicTimeout { get; } = 200;

        /// <summary>
        /// How long a fresh sign-in may report Connecting while not every site is up.
        /// </summary>
        public TimePassed ConnectingStatusTimeout { get; } = (TimePassed)30d;

        /// <summary>
        /// The time a connection to the controller or a gateway may take, in seconds.
        /// </summary>
        public int ConnectionTimeout { get; } = 10;

        /// <summary>
        /// A retry timeout that starts at 5 seconds and doubles after each failed attempt, up to
        /// 5 minutes.
        /// </summary>
        public static TimeoutIncreasing CreateBackoffTimeout()
        {
            return new TimeoutIncreasing((TimePassed)5d, (TimePassed)300d);
        }
    }
}
