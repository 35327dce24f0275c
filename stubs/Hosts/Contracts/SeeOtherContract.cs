// Stand-in hosts (not the product's servers): the body of a 303 answer; RestServer also sends
// its location as the Location header.
using System.Runtime.Serialization;

namespace StandIn.Hosts.Contracts
{
    /// <summary>
    /// Where the sign-in goes on.
    /// </summary>
    [DataContract]
    internal class SeeOtherContract
    {
        [DataMember(Name = "location")]
        public string Location { get; set; }
    }
}
