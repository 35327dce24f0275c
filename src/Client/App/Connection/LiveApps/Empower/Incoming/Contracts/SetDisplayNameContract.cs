using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The display name the user typed.
    /// </summary>
    [DataContract]
    public class SetDisplayNameContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
