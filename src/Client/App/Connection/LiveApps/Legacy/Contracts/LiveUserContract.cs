using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    /// <summary>
    /// The signed-in user as the interface shows it: the display name only.
    /// </summary>
    [DataContract]
    public class LiveUserContract
    {
        [DataMember(Name = "name")]
        public string Name;
    }
}
