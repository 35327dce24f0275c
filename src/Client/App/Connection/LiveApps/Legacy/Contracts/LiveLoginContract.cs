/*
 * Abstract base for the login-step actions that adds navigation flags, the identity provider name,
 * the controller url the user typed and an authenticating flag to LiveActionContract. Subclasses
 * still supply Type.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    public abstract class LiveLoginContract : LiveActionContract
    {
        [DataMember(Name = "gotoControllerUrl")]
        public bool GotoControllerUrl;

        [DataMember(Name = "gotoProvider")]
        public bool GotoProvider;

        [DataMember(Name = "wizardEnabled")]
        public bool WizardEnabled;

        [DataMember(Name = "identityProviderName")]
        public string IdentityProviderName;

        [DataMember(Name = "inputtedControllerUrl")]
        public string InputtedControllerUrl;

        [DataMember(Name = "authenticating")]
        public bool Authenticating;
    }
}
