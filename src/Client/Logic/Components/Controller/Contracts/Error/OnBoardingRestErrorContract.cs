using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    /// <summary>
    /// The DataContract of RestErrorContract covers these members too, so their DataMember names
    /// apply.
    /// </summary>
    public class OnBoardingRestErrorContract : RestErrorContract
    {
        [DataMember(Name = "otpRequired")]
        public bool OtpRequired { get; set; }

        [DataMember(Name = "otpMessage")]
        public string OtpMessage { get; set; }
    }
}
