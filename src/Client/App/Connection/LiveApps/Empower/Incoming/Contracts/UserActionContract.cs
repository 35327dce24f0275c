using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// Names a user action by its id.
    /// </summary>
    [DataContract]
    public class UserActionContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }
}
