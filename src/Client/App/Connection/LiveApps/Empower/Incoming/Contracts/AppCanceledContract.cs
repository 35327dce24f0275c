using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The id of the client app the user abandoned.
    /// </summary>
    [DataContract]
    public class AppCanceledContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }
}
