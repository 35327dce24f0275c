using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    /// <summary>
    /// An app of the session as the connected screen lists it; Status is "allowed", "remedy" or
    /// "blocked".
    /// </summary>
    [DataContract]
    public class ListedAppContract
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }
    }
}
