using System.Runtime.Serialization;

namespace Shared.Communication.JsonRpc.Contracts
{
    /// <summary>
    /// The error object of a JSON-RPC error reply; its optional data member is not read.
    /// </summary>
    [DataContract]
    internal class JsonRpcErrorContract
    {
        [DataMember(Name = "code")]
        public long Code;

        [DataMember(Name = "message")]
        public string Message;
    }
}
