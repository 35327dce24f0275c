/*
 * Base body for submitting a one-time password with its claim suffix and provider id; Type names
 * the OTP kind and is set by constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class OtpContract
    {
        /// <summary>
        /// The setter is protected, so only this class and its subclasses choose the type;
        /// RadiusOtpContract overwrites it after this constructor has run.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "otp")]
        public string Otp { get; set; }

        [DataMember(Name = "claimSuffix")]
        public string ClaimSuffix { get; set; }

        [DataMember(Name = "providerId")]
        public Guid ProviderId { get; set; }

        public OtpContract()
        {
            Type = "DefaultTimeBased";
        }

        public override string ToString()
        {
            // Omits Otp, so the code itself is not logged.
            return $"Type: {Type}, ClaimSuffix: {ClaimSuffix}, ProviderId: {ProviderId}";
        }
    }
}
