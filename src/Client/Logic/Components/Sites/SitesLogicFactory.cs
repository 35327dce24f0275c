namespace Shared.Client.Logic.Components.Sites
{
    using Base.Stream.Interfaces;
    using Base.Types;
    using Gateway.Factory;
    using Provider.Interfaces;
    using UserAction.Interfaces;

    /// <summary>
    /// Builds each session's sites logic; the gateways' control channels are opened through the
    /// given factory (the tunnel's, on this platform).
    /// </summary>
    public class SitesLogicFactory
    {
        private readonly ITextMessageCommunicationFactory _communicationFactory;
        private readonly TimeoutSettings _timeoutSettings;
        private readonly ITokenProvider _tokenProvider;
        private readonly IUntrustedClaimsTokenConsumer _untrustedClaimsTokenConsumer;
        private readonly ICertificateProvider _certificateProvider;

        /// <summary>
        /// All dependencies are kept for the factory's lifetime and given to every session it
        /// builds.
        /// </summary>
        public SitesLogicFactory(ITextMessageCommunicationFactory communicationFactory, TimeoutSettings timeoutSettings, ITokenProvider tokenProvider,
            IUntrustedClaimsTokenConsumer untrustedClaimsTokenConsumer, ICertificateProvider certificateProvider)
        {
            _communicationFactory = communicationFactory;
            _timeoutSettings = timeoutSettings;
            _tokenProvider = tokenProvider;
            _untrustedClaimsTokenConsumer = untrustedClaimsTokenConsumer;
            _certificateProvider = certificateProvider;
        }

        /// <summary>
        /// Gateway remedies go to remedyConsumer.
        /// </summary>
        public SitesLogic Create(ISiteStatusProvider siteStatusProvider, IRemedyConsumer remedyConsumer)
        {
            // A new gateway logic factory is built per session. Only the site status provider and
            // the remedy consumer differ between sessions; the rest is shared from this factory.
            return new SitesLogic(new GatewayLogicFactory(_communicationFactory, _timeoutSettings, _tokenProvider, _untrustedClaimsTokenConsumer,
                _certificateProvider, siteStatusProvider, remedyConsumer));
        }
    }
}
