/*
 * Builds a GatewayLogic for one named gateway of one site from the entitlement tokens held by the
 * token provider. CreateGatewayLogic looks up the site's entitlement token and the gateway entry
 * inside it, and returns null if either is missing. Otherwise it creates a ControlChannelFactory
 * from the site's API version, the gateway's control-channel URL and the dependencies injected
 * here, and passes that factory to a new GatewayLogic.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Gateway.Factory
{
    public class GatewayLogicFactory : IGatewayLogicFactory
    {
        private readonly ITextMessageCommunicationFactory _tunCommunicationFactory;
        private readonly TimeoutSettings _timeoutSettings;
        private readonly ITokenProvider _tokenProvider;
        private readonly IUntrustedClaimsTokenConsumer _untrustedTokenConsumer;
        private readonly ISiteStatusProvider _siteStatusProvider;
        private readonly IRemedyConsumer _remedyConsumer;
        private readonly ICertificateProvider _certificateProvider;

        public GatewayLogicFactory(
            ITextMessageCommunicationFactory tunCommunicationFactory,
            TimeoutSettings timeoutSettings,
            ITokenProvider tokenProvider,
            IUntrustedClaimsTokenConsumer untrustedTokenConsumer,
            ICertificateProvider certificateProvider,
            ISiteStatusProvider siteStatusProvider,
            IRemedyConsumer remedyConsumer
        )
        {
            _tunCommunicationFactory = tunCommunicationFactory;
            _timeoutSettings = timeoutSettings;
            _tokenProvider = tokenProvider;
            _untrustedTokenConsumer = untrustedTokenConsumer;
            _siteStatusProvider = siteStatusProvider;
            _remedyConsumer = remedyConsumer;
            _certificateProvider = certificateProvider;
        }

        public IGatewayLogic CreateGatewayLogic(int protocolVersion, string siteName, string gatewayName, ClientAppSource clientAppSource)
        {
            // If AuthorizationData is null, the token is null; otherwise the first token whose
            // site name equals siteName under ordinal string comparison is taken.
            var entitlementToken = _tokenProvider.AuthorizationData?.Tokens.Find(token => token.SiteInfo.Name == siteName);
            var gatewayInfo = entitlementToken?.SiteInfo.Gateways.Find(gateway => gateway.Name == gatewayName);
            // A null result covers every missing step: no authorization data, no token for the
            // site, or no gateway with that name in the token.
            if (gatewayInfo == null)
            {
                return null;
            }

            // The connection timeout is the only value taken from the injected timeout settings.
            var controlChannelFactory = new ControlChannelFactory(
                entitlementToken.SiteInfo.ApiVersion,
                siteName,
                gatewayName,
                _tunCommunicationFactory,
                _remedyConsumer,
                _siteStatusProvider,
                _tokenProvider,
                _certificateProvider,
                _timeoutSettings.ConnectionTimeout,
                gatewayInfo.ControlChannelUrl
            );
            // The retry timeout comes from a static TimeoutSettings method, not from the injected
            // _timeoutSettings instance.
            TimeoutIncreasing connectionRetryTimeout = TimeoutSettings.CreateBackoffTimeout();

            return new GatewayLogic(
                siteName,
                gatewayName,
                controlChannelFactory,
                _tokenProvider,
                _untrustedTokenConsumer,
                clientAppSource,
                connectionRetryTimeout
            );
        }
    }
}
