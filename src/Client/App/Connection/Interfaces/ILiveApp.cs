using System;

namespace Shared.Client.App.Connection.Interfaces
{
    /// <summary>
    /// One interface connection after its ready handshake; it cannot tell why its connection
    /// ended, only that it did.
    /// </summary>
    public interface ILiveApp : IDisposable
    {
        bool IsMainConnection { get; }

        /// <summary>
        /// Tells the business logic that this interface is ready.
        /// </summary>
        void Ready();

        /// <summary>
        /// Blocks until the connection has dropped.
        /// </summary>
        void WaitDisconnect();

        /// <summary>
        /// Asks the business logic to shut down.
        /// </summary>
        void Shutdown();
    }
}
