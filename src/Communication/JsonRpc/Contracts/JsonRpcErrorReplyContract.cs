using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace Shared.Communication.JsonRpc.Contracts
{
    /// <summary>
    /// The error answer to a call; the id is null when the call's id could not be read.
    /// </summary>
    [DataContract]
    internal class JsonRpcErrorReplyContract
    {
        [DataMember(Name = "jsonrpc")]
        public string JsonRpc = "2.0";

        [DataMember(Name = "error")]
        public JsonRpcErrorContract Error;

        [DataMember(Name = "id")]
        public JToken Id;
    }
}
