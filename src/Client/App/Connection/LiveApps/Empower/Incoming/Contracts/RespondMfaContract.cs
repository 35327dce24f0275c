using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// A one-time code in clear text for the prompt with this id; it must stay out of logs.
    /// </summary>
    [DataContract]
    public class RespondMfaContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "pin")]
        public string Pin { get; set; }
    }
}
