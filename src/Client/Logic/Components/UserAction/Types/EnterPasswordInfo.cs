using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// The credential a remedy asks for: a password, a SAML response or signed data, for the
    /// claim in RemedyProperties.
    /// </summary>
    public class EnterPasswordInfo
    {
        public RemedyProperties RemedyProperties { get; set; }

        public string Password { get; set; }

        public string SamlToken { get; set; }

        public SignedData SignedData { get; set; }

        /// <summary>
        /// Leaves the credentials out.
        /// </summary>
        public override string ToString()
        {
            return $"[EnterPasswordInfo: {RemedyProperties}]";
        }
    }
}
