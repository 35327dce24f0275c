using System.Runtime.Serialization;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    /// <summary>
    /// A remedy or renewal prompt in the form only the Empower interface gets; Type names the
    /// respond call that answers it by Id. An mfaCode prompt carries the seed to enrol when the
    /// controller gave one.
    /// </summary>
    [DataContract]
    public class PromptContract : LiveRemedyActionContract
    {
        private readonly string _type;

        public PromptContract(string type, string message) : base(message)
        {
            _type = type;
        }

        public override string Type => _type;

        [DataMember(Name = "secret", EmitDefaultValue = false)]
        public string Secret { get; set; }

        [DataMember(Name = "barcode", EmitDefaultValue = false)]
        public string Barcode { get; set; }

        [DataMember(Name = "otpAuthUrl", EmitDefaultValue = false)]
        public string OtpAuthUrl { get; set; }
    }
}
