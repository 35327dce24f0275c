using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The controller URL as the user typed it.
    /// </summary>
    [DataContract]
    public class SetUrlContract
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }
    }
}
