using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// The one-time password sent with an on-boarding sign-in; State is the RADIUS state, or
    /// null.
    /// </summary>
    [DataContract]
    public class OnBoardingOtp
    {
        [DataMember(Name = "otp")]
        public string Otp { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }
    }
}
