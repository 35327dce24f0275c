using System.Runtime.Serialization;

namespace Shared.Communication.JsonRpc.Contracts
{
    /// <summary>
    /// An outgoing call; params is left out when there are none.
    /// </summary>
    [DataContract]
    internal class JsonRpcRequestContract
    {
        [DataMember(Name = "jsonrpc")]
        public string JsonRpc = "2.0";

        [DataMember(Name = "method")]
        public string Method;

        [DataMember(Name = "params", EmitDefaultValue = false)]
        public object Params;

        [DataMember(Name = "id")]
        public int Id;
    }
}
