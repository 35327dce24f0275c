using Shared.Base.Stream.Interfaces;

namespace Shared.Service.Interfaces
{
    /// <summary>
    /// Makes the server of the service's local connections, already accepting when returned.
    /// </summary>
    public interface IServiceServerCommunicationFactory
    {
        ICommunicationServer Create(bool multipleConnections);
    }
}
