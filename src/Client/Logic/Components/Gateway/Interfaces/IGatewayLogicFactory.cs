using Shared.Client.Logic.Components.ClientApps;

namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
    /// <summary>
    /// Builds the logic that keeps the client signed in at one gateway of a site.
    /// </summary>
    public interface IGatewayLogicFactory
    {
        /// <summary>
        /// Null when no entitlement token names the site or its gateway. The gateway's app list
        /// goes to clientAppSource.
        /// </summary>
        IGatewayLogic CreateGatewayLogic(int protocolVersion, string siteName, string gatewayName, ClientAppSource clientAppSource);
    }
}
