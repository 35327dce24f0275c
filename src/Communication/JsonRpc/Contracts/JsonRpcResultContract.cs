using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace Shared.Communication.JsonRpc.Contracts
{
    /// <summary>
    /// The answer to a call; a null result is still written.
    /// </summary>
    [DataContract]
    internal class JsonRpcResultContract
    {
        [DataMember(Name = "jsonrpc")]
        public string JsonRpc = "2.0";

        [DataMember(Name = "result")]
        public object Result;

        [DataMember(Name = "id")]
        public JToken Id;
    }
}
