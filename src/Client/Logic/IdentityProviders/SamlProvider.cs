using System;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// A provider whose sign-in happens on an external page (type "saml"): the controller
    /// redirects the sign-in there, the user signs in in the browser and the client signs in
    /// again. No SAML response reaches the client, so none is sent.
    /// </summary>
    public class SamlProvider : IdentityProvider
    {
        public const string ProviderType = "saml";

        public SamlProvider(string name, string displayName, bool isDefault, string type, string redirectUrl, Guid? id)
            : base(name, displayName, isDefault, type, redirectUrl, id)
        {
        }

        /// <summary>
        /// The page the controller last redirected the sign-in to; null after a successful one.
        /// </summary>
        public string SeeOtherLocation { get; private set; }

        public override string AuthenticationFailureMessage => DisplayMessages.SamlFailed;

        /// <summary>
        /// Each sign-in goes through the external page, so renewal needs the user.
        /// </summary>
        public override bool RequireUiAction()
        {
            return true;
        }

        /// <summary>
        /// The user's settings of this kind live on the external page, so there is nothing to take
        /// over.
        /// </summary>
        public override void CopySettings(IdentityProvider other)
        {
        }

        public override void DiscardToken()
        {
            SeeOtherLocation = null;
        }

        public override void SeeOther(string location)
        {
            SeeOtherLocation = location;
        }

        /// <summary>
        /// The user is known only to the external page, so the cookie is kept per provider.
        /// </summary>
        public override string CreateDistinguishedOnBoardingCookieKey()
        {
            return Name;
        }

        public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
        {
            return new LoginContract
            {
                ProviderName = Name,
                DeviceId = deviceInfo.DeviceId,
                Hostname = deviceInfo.MachineName,
                Platform = deviceInfo.Platform
            };
        }

        public override ILoginHandler CreateLoginHandler(ActionCenter actionCenter, ControllerLoginApi controllerLoginApi,
            ProviderHandlerFactory providerHandlerFactory, ISettingsManager settingsManager, ISecureStorage secureStorage, LoginData loginData)
        {
            return new SamlLoginHandler(actionCenter, controllerLoginApi, settingsManager, loginData, this);
        }
    }
}
