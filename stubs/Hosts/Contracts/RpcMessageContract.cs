// Stand-in hosts (not the product's servers): one JSON-RPC 2.0 message of the stand-in gateway's control channel.
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace StandIn.Hosts.Contracts
{
    /// <summary>
    /// A call (method, params, id), a notification (no id) or an answer (result or error, id);
    /// members that are not set are left out.
    /// </summary>
    [DataContract]
    internal class RpcMessageContract
    {
        [DataMember(Name = "jsonrpc")]
        public string JsonRpc { get; set; } = "2.0";

        [DataMember(Name = "method", EmitDefaultValue = false)]
        public string Method { get; set; }

        [DataMember(Name = "params", EmitDefaultValue = false)]
        public object Params { get; set; }

        [DataMember(Name = "result", EmitDefaultValue = false)]
        public object Result { get; set; }

        [DataMember(Name = "error", EmitDefaultValue = false)]
        public RpcErrorContract Error { get; set; }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public JToken Id { get; set; }
    }
}
