namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// A one-time password answer for a remedy. State is set for a RADIUS challenge; Timeout is
    /// the extra wait in seconds for push and FIDO2 answers.
    /// </summary>
    public class OtpRequestInformation
    {
        public RemedyProperties RemedyProperties { get; set; }

        public string Otp { get; set; }

        /// <summary>
        /// The sign-in password is sent in place of a one-time password.
        /// </summary>
        public bool SendPassword { get; set; }

        public string State { get; set; }

        public bool Push { get; set; }

        public bool FIDO2 { get; set; }

        public int Timeout { get; set; }

        /// <summary>
        /// Leaves the password out.
        /// </summary>
        public override string ToString()
        {
            return $"[OtpRequestInformation: {RemedyProperties}, State '{State}', Push '{Push}', FIDO2 '{FIDO2}', Timeout '{Timeout}']";
        }
    }
}
