using System;
using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
    /// <summary>
    /// Keeps the client signed in at one gateway of a site, polled through Process.
    /// </summary>
    public interface IGatewayLogic : IDisposable
    {
        /// <summary>
        /// Idle once the gateway holds the current tokens.
        /// </summary>
        LogicStatus Status { get; }

        string GatewayName { get; }

        void Process(Time currentTime);

        /// <summary>
        /// The next poll signs in again instead of only passing on new tokens.
        /// </summary>
        void ForceReconnect();

        void ChangeTimeoutBehavior(Timeout.Behavior behavior);

        /// <summary>
        /// Lengthens the current wait before the next attempt by the given seconds.
        /// </summary>
        void AddTimeoutBuffer(int timeout);
    }
}
