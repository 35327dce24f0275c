namespace Shared.Client.Logic.Provider
{
    using Components.Controller;
    using Components.Login;
    using DeviceClaims.Interfaces;
    using Interfaces;

    /// <summary>
    /// Builds each sign-in's site status provider from the process's token, certificate and
    /// device-claims holders and its controller API.
    /// </summary>
    public class SiteStatusProviderFactory
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly ControllerApi _controllerApi;
        private readonly IUntrustedClaimsHandler _untrustedClaimsHandler;

        public SiteStatusProviderFactory(ITokenProvider tokenProvider, ICertificateProvider certificateProvider, ControllerApi controllerApi,
            IUntrustedClaimsHandler untrustedClaimsHandler)
        {
            _tokenProvider = tokenProvider;
            _certificateProvider = certificateProvider;
            _controllerApi = controllerApi;
            _untrustedClaimsHandler = untrustedClaimsHandler;
        }

        /// <summary>
        /// The controller and identity provider are those the sign-in chose.
        /// </summary>
        public SiteStatusProvider Create(LoginData loginData)
        {
            return new SiteStatusProvider(loginData.ControllerUrl, loginData.IdentityProvider, _tokenProvider, _certificateProvider, _controllerApi,
                _untrustedClaimsHandler);
        }
    }
}
