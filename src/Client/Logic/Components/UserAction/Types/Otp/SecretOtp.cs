namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    /// <summary>
    /// A new authenticator secret for the user to enrol, as text, barcode image and otpauth URL.
    /// </summary>
    public class SecretOtp : IOtpSeed
    {
        public SecretOtp(string secret, string barcode, string otpAuthUrl)
        {
            Secret = secret;
            Barcode = barcode;
            OtpAuthUrl = otpAuthUrl;
        }

        public string Secret { get; }

        public string Barcode { get; }

        public string OtpAuthUrl { get; }
    }
}
