namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A push to the user's device; with SendPassword the sign-in password stands in for the
    /// one-time password.
    /// </summary>
    public class PushOtp : OtpSeedWithTimeout
    {
        public PushOtp(bool sendPassword, int timeout) : base(timeout)
        {
            SendPassword = sendPassword;
        }

        public bool SendPassword { get; }
    }
}
