// Stand-in hosts (not the product's servers): the error of a JSON-RPC answer of the stand-in gateway.
using System.Runtime.Serialization;

namespace StandIn.Hosts.Contracts
{
    /// <summary>
    /// The gateway's error code (0 no session, 2 invalid message, 3/5 claims token invalid/expired,
    /// 4/6 entitlement token invalid/expired) and its text.
    /// </summary>
    [DataContract]
    internal class RpcErrorContract
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
