/*
 * Login action of type identityProvider that lists provider names along with a default and a
 * selected one.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    public class LiveIdentityProviderContract : LiveLoginContract
    {
        /// <summary>
        /// Serialized as validationError, not under the field's own name.
        /// </summary>
        [DataMember(Name = "validationError")]
        public string ValidationErrorMessage;

        [DataMember(Name = "providers")]
        public string[] Providers;

        [DataMember(Name = "defaultProvider")]
        public string DefaultProvider;

        [DataMember(Name = "selectedProvider")]
        public string SelectedProvider;

        public override string Type => "identityProvider";
    }
}
