using System;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    /// <summary>
    /// The client's end of one gateway's control channel: it signs in to the gateway with the
    /// tokens, passes on new tokens and raises the gateway's calls as events.
    /// </summary>
    public interface IControlChannelClient : IControlChannelEvents, IDisposable
    {
        Connection Connection { get; }

        IControlChannelRequestHandler<bool> BeginLogin(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken);

        IControlChannelRequestHandler<bool> BeginUpdateTokens(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken);
    }
}
