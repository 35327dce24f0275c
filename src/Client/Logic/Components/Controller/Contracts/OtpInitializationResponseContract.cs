/*
 * Maps the controller's reply when OTP is started: its type, a secret, a barcode and an otpauth
 * URL, a message, a state string, a timeout, whether to send the password, a challenge and whether
 * this is a registration flow.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class OtpInitializationResponseContract
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "secret")]
        public string Secret { get; set; }

        [DataMember(Name = "barcode")]
        public string Barcode { get; set; }

        [DataMember(Name = "otpAuthUrl")]
        public string OtpAuthUrl { get; set; }

        [DataMember(Name = "responseMessage")]
        public string ResponseMessage { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        /// <summary>
        /// Kept as a plain int as received; this type does not convert it.
        /// </summary>
        [DataMember(Name = "timeout")]
        public int Timeout { get; set; }

        [DataMember(Name = "sendPassword")]
        public bool SendPassword { get; set; }

        [DataMember(Name = "challenge")]
        public string Challenge { get; set; }

        /// <summary>
        /// The property name differs from the key: registrationFlow maps to IsRegistrationFlow.
        /// </summary>
        [DataMember(Name = "registrationFlow")]
        public bool IsRegistrationFlow { get; set; }

        public override string ToString()
        {
            // Leaves out Secret, Barcode and OtpAuthUrl, so logs carry none of those three values.
            return $"Type: {Type}, ResponseMessage: {ResponseMessage}, State: {State}, Timeout: {Timeout}, SendPassword: {SendPassword}, Challenge: {Challenge}, IsRegistrationFlow: {IsRegistrationFlow}";
        }
    }
}
