using Shared.Client.Logic.Components.TunDriver.Contracts;
using Shared.Proxy;

namespace Shared.Client.Logic.Components.TunDriver.Interfaces
{
    /// <summary>
    /// The tunnel's side of the control channels: it carries JSON-RPC messages to and from the
    /// gateway each site is connected through, inside that site's tunnel.
    /// </summary>
    public interface ITunDriverControlChannelCommunication
    {
        event OnProxyControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;

        /// <summary>
        /// Raised with the site's name when a message for it could not be sent.
        /// </summary>
        event OnProxyControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;

        /// <summary>
        /// May throw when the site is not deployed or not connected yet.
        /// </summary>
        void SendToServer(TunDriverControlChannelMessageContract contract);
    }
}
