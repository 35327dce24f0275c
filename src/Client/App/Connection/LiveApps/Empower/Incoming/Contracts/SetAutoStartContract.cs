using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// Whether the client starts with the system.
    /// </summary>
    [DataContract]
    public class SetAutoStartContract
    {
        [DataMember(Name = "autoStart")]
        public bool AutoStart { get; set; }
    }
}
