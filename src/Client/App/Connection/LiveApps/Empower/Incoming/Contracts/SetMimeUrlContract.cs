using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// An encoded sign-in URL, and the display name given with it, if any.
    /// </summary>
    [DataContract]
    public class SetMimeUrlContract
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }
    }
}
