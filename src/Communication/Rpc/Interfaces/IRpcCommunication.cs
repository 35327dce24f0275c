using System;
using System.Threading.Tasks;

namespace Shared.Communication.Rpc.Interfaces
{
    /// <summary>
    /// Calls methods on the other end of an RPC connection. The blocking calls throw IOException
    /// when the connection is lost and RpcException when the other end answers with an error.
    /// </summary>
    public interface IRpcCommunication : IDisposable
    {
        event Action OnDisconnected;

        T RequestWithObject<T>(string method, object parameters = null);

        T Request<T>(string method, params object[] args);

        Task<T> RequestWithObjectTask<T>(string method, object parameters);

        void StartBlocking();
    }
}
