using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The reason the user gave to the prompt with this id.
    /// </summary>
    [DataContract]
    public class RespondReasonContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "reason")]
        public string Reason { get; set; }
    }
}
