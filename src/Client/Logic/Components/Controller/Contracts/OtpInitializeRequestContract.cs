/*
 * Request to start OTP for a provider, sent with the user's password.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class OtpInitializeRequestContract
    {
        /// <summary>
        /// True is already the default for EmitDefaultValue, so the key is written even when the
        /// password is null.
        /// </summary>
        [DataMember(Name = "userPassword", EmitDefaultValue = true)]
        public string UserPassword { get; set; }

        [DataMember(Name = "providerId")]
        public string ProviderId { get; set; }
    }
}
