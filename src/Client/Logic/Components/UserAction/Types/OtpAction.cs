using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// Asks for the one-time password a remedy wants for the claim in RemedyProperties. An answer
    /// only holds the password; whoever raised the action sends it to the controller with the
    /// seed. No legacy contract can carry a code, so the legacy interface has no form for it; the
    /// Empower interface answers it through Answer.
    /// </summary>
    public class OtpAction : ProviderAction
    {
        public OtpAction(string message, RemedyProperties remedyProperties)
        {
            Message = message;
            RemedyProperties = remedyProperties;
        }

        public string Message { get; }

        public RemedyProperties RemedyProperties { get; }

        /// <summary>
        /// What the controller gave when the password was set up; null until then.
        /// </summary>
        public IOtpSeed Seed { get; set; }

        /// <summary>
        /// The one-time password in clear text until it has been sent.
        /// </summary>
        public string Otp { get; set; }

        public void Answer(string otp)
        {
            Otp = otp;
            RaiseUserInput();
        }
    }
}
