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
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// A provider that signs in with a username and password (type "credentials"). Its
    /// credentials are kept in memory; remembering them across starts is up to the settings.
    /// </summary>
    public class CredentialProvider : IdentityProvider, IRememberMe
    {
        public const string ProviderType = "credentials";

        public CredentialProvider(string name, string displayName, bool isDefault, string type, string redirectUrl, Guid? id)
            : base(name, displayName, isDefault, type, redirectUrl, id)
        {
        }

        /// <summary>
        /// Never null; empty until the user or the configuration fills it.
        /// </summary>
        public Credentials Credentials { get; set; } = new Credentials(null, null);

        public bool RememberMe { get; private set; }

        public override string AuthenticationFailureMessage => DisplayMessages.InvalidPassword;

        public void SetRememberMe(bool rememberMe)
        {
            RememberMe = rememberMe;
        }

        /// <summary>
        /// Password sign-in needs no page of its own, so renewal runs without the user.
        /// </summary>
        public override bool RequireUiAction()
        {
            return false;
        }

        public override void CopySettings(IdentityProvider other)
        {
            if (other is CredentialProvider credentialProvider)
            {
                RememberMe = credentialProvider.RememberMe;
                Credentials = new Credentials(credentialProvider.Credentials.Username, credentialProvider.Credentials.Password);
            }
        }

        /// <summary>
        /// The password stays, so that the next renewal can sign in with it.
        /// </summary>
        public override void DiscardToken()
        {
        }

        /// <summary>
        /// A password sign-in has no external page to go to, so the redirect is only logged.
        /// </summary>
        public override void SeeOther(string location)
        {
            Log.Warn($"Provider '{Name}' signs in with a password but the controller redirected it to '{location}'.");
        }

        public override string CreateDistinguishedOnBoardingCookieKey()
        {
            return string.IsNullOrEmpty(Credentials.Username) ? null : $"{Name}-{Credentials.Username}";
        }

        public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
        {
            return new LoginContract
            {
                ProviderName = Name,
                Username = Credentials.Username,
                Password = Credentials.Password,
                DeviceId = deviceInfo.DeviceId,
                Hostname = deviceInfo.MachineName,
                Platform = deviceInfo.Platform
            };
        }

        public override ILoginHandler CreateLoginHandler(ActionCenter actionCenter, ControllerLoginApi controllerLoginApi,
            ProviderHandlerFactory providerHandlerFactory, ISettingsManager settingsManager, ISecureStorage secureStorage, LoginData loginData)
        {
            return new CredentialsLoginHandler(actionCenter, controllerLoginApi, settingsManager, loginData, this);
        }
    }
}
