/*
 * OTP body for RADIUS that adds a state string, held in a public field.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class RadiusOtpContract : OtpContract
    {
        [DataMember(Name = "state")]
        public string State;

        public RadiusOtpContract()
        {
            // The base constructor sets DefaultTimeBased first, and this line then replaces it
            // with Radius.
            Type = "Radius";
        }

        public override string ToString()
        {
            return $"State: {State}";
        }
    }
}
