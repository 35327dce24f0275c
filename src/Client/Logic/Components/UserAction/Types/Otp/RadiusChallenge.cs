namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A RADIUS challenge; State must go back to the controller with the answer.
    /// </summary>
    public class RadiusChallenge : OtpSeedWithTimeout
    {
        public RadiusChallenge(string responseMessage, string state, int timeout) : base(timeout)
        {
            ResponseMessage = responseMessage;
            State = state;
        }

        public string ResponseMessage { get; }

        public string State { get; }
    }
}
