using System;

namespace Shared.Base.Stream.Interfaces
{
    /// <summary>
    /// Accepts connections and hands each one to OnConnectionOpen.
    /// </summary>
    public interface ICommunicationServer : IDisposable
    {
        event ConnectionOpenDelegate OnConnectionOpen;
    }
}
