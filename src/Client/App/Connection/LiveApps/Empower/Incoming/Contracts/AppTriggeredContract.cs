using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The id of the client app the user picked.
    /// </summary>
    [DataContract]
    public class AppTriggeredContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }
}
