using System;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces
{
    /// <summary>
    /// Opens control channels to one gateway for its gateway logic.
    /// </summary>
    public interface IControlChannelFactory
    {
        /// <summary>
        /// Null when the gateway has none.
        /// </summary>
        Uri ControlChannelUrl { get; }

        IControlChannelClient CreateControlChannelClient(IGatewayLogic gatewayLogic);

        /// <summary>
        /// Releases what was tied to the last channel opened.
        /// </summary>
        void CleanUp();
    }
}
