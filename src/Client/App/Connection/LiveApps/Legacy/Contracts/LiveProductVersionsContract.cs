using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    /// <summary>
    /// The product versions the interface shows; only the client's own is known here.
    /// </summary>
    [DataContract]
    public class LiveProductVersionsContract
    {
        [DataMember(Name = "client")]
        public string Client;
    }
}
