using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The locale the interface shows.
    /// </summary>
    [DataContract]
    public class SetLocaleContract
    {
        [DataMember(Name = "locale")]
        public string Locale { get; set; }
    }
}
