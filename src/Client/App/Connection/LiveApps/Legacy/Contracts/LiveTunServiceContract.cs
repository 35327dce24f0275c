using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    /// <summary>
    /// The tunnel service's settings as the interface shows them, passed on whole from the tunnel
    /// driver: whether the tunnel holds a deployment of the sites.
    /// </summary>
    [DataContract]
    public class LiveTunServiceContract
    {
        [DataMember(Name = "connected")]
        public bool Connected;
    }
}
