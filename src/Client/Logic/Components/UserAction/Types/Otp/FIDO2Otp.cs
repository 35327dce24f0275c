namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A FIDO2 challenge, either to register an authenticator or to sign with one.
    /// </summary>
    public class FIDO2Otp : IOtpSeed
    {
        public FIDO2Otp(string challenge, bool isRegistrationFlow)
        {
            Challenge = challenge;
            IsRegistrationFlow = isRegistrationFlow;
        }

        public string Challenge { get; }

        public bool IsRegistrationFlow { get; }
    }
}
