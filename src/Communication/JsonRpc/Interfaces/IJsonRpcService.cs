namespace Shared.Communication.JsonRpc.Interfaces
{
    /// <summary>
    /// A service whose public methods are the JSON-RPC methods the other end may call.
    /// </summary>
    public interface IJsonRpcService
    {
        /// <summary>
        /// Receives an error reply that is not tied to a request of this side.
        /// </summary>
        void on_error(long code, string message);
    }
}
