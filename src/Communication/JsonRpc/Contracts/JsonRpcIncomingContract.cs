using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace Shared.Communication.JsonRpc.Contracts
{
    /// <summary>
    /// Any received JSON-RPC message: a call when it has a method, else a reply.
    /// </summary>
    [DataContract]
    internal class JsonRpcIncomingContract
    {
        [DataMember(Name = "method")]
        public string Method;

        [DataMember(Name = "params")]
        public JToken Params;

        [DataMember(Name = "id")]
        public JToken Id;

        [DataMember(Name = "result")]
        public JToken Result;

        [DataMember(Name = "error")]
        public JsonRpcErrorContract Error;
    }
}
