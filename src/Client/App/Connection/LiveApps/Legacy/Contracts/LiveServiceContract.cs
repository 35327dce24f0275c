using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    /// <summary>
    /// A site as the interface lists it; Gateway is the gateway it is connected through, if any.
    /// </summary>
    [DataContract]
    public class LiveServiceContract
    {
        [DataMember(Name = "name")]
        public string Name;

        [DataMember(Name = "connected")]
        public bool Connected;

        [DataMember(Name = "gateway")]
        public string Gateway;
    }
}
