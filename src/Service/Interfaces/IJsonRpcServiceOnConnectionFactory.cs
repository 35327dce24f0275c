using Shared.Communication.JsonRpc.Interfaces;

namespace Shared.Service.Interfaces
{
    /// <summary>
    /// Makes the service that answers the calls of one new connection.
    /// </summary>
    public interface IJsonRpcServiceOnConnectionFactory
    {
        IJsonRpcService CreateService();
    }
}
