/*
 * Holds only the password warning from an authentication response.
 */
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.Controller.Types
{
    public class PostAuthenticationResponse
    {
        public PasswordWarningContract PasswordWarning { get; set; }
    }
}
