using System.Runtime.Serialization;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    /// <summary>
    /// The sign-in screen: the pending step, or no step while the client signs in by itself.
    /// Task carries the step's fields only when the legacy interface has a form for it; the
    /// mfaCode step carries the seed to enrol when the controller gave one.
    /// </summary>
    [DataContract]
    public class LoginViewContract : ViewContract
    {
        [DataMember(Name = "step")]
        public string Step { get; set; }

        [DataMember(Name = "errorMessage")]
        public string ErrorMessage { get; set; }

        [DataMember(Name = "task")]
        public LiveActionContract Task { get; set; }

        [DataMember(Name = "secret", EmitDefaultValue = false)]
        public string Secret { get; set; }

        [DataMember(Name = "barcode", EmitDefaultValue = false)]
        public string Barcode { get; set; }

        [DataMember(Name = "otpAuthUrl", EmitDefaultValue = false)]
        public string OtpAuthUrl { get; set; }
    }
}
