namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A seed whose answer may take the user a while; Timeout is the extra wait in seconds.
    /// </summary>
    public abstract class OtpSeedWithTimeout : IOtpSeed
    {
        protected OtpSeedWithTimeout(int timeout)
        {
            Timeout = timeout;
        }

        public int Timeout { get; }
    }
}
