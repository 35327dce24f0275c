// Stand-in hosts (not the product's servers): the answer to GET /identity-providers/.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace StandIn.Hosts.Contracts
{
    /// <summary>
    /// The identity providers under "data". The client's ProviderNamesContract is a
    /// [CollectionDataContract], which Newtonsoft writes under "Data", so it is not written here.
    /// </summary>
    [DataContract]
    internal class ProviderListContract
    {
        [DataMember(Name = "data")]
        public List<ProviderNameObject> Data { get; set; }
    }
}
