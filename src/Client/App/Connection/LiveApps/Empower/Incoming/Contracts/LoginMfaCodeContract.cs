using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// A one-time code in clear text; it must stay out of logs.
    /// </summary>
    [DataContract]
    public class LoginMfaCodeContract
    {
        [DataMember(Name = "pin")]
        public string Pin { get; set; }
    }
}
