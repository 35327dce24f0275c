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

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// An identity provider the controller offers, as listed by it (name, display name, default
    /// flag, type, redirect URL, optional id). Each kind knows what it sends to sign in. The kinds
    /// are credentials, certificate and SAML; any other type the controller lists cannot be built
    /// here.
    /// </summary>
    public abstract class IdentityProvider
    {
        protected IdentityProvider(string name, string displayName, bool isDefault, string type, string redirectUrl, Guid? id)
        {
            Name = name;
            DisplayName = displayName;
            IsDefault = isDefault;
            Type = type;
            RedirectUrl = redirectUrl;
            Id = id;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public bool IsDefault { get; }

        /// <summary>
        /// The type text the controller gave; CreateDefaultProviderFromType builds the same kind
        /// from it again.
        /// </summary>
        public string Type { get; }

        public string RedirectUrl { get; }

        public Guid? Id { get; }

        /// <summary>
        /// The message shown when the controller rejects this provider's sign-in.
        /// </summary>
        public abstract string AuthenticationFailureMessage { get; }

        /// <summary>
        /// True when signing in again needs the user, e.g. for an external sign-in page.
        /// </summary>
        public abstract bool RequireUiAction();

        /// <summary>
        /// Takes over the user's settings (remembered credentials and the like) from another
        /// provider of the same kind; null or another kind changes nothing.
        /// </summary>
        public abstract void CopySettings(IdentityProvider other);

        /// <summary>
        /// Drops a credential that may be used only once, after a successful sign-in.
        /// </summary>
        public abstract void DiscardToken();

        /// <summary>
        /// Records where the controller redirected the sign-in to.
        /// </summary>
        public abstract void SeeOther(string location);

        /// <summary>
        /// The part of the on-boarding cookie key that names this provider and user; null or empty
        /// means no cookie is kept.
        /// </summary>
        public abstract string CreateDistinguishedOnBoardingCookieKey();

        /// <summary>
        /// The sign-in request for this provider from this device; a kind that signs with a
        /// certificate may throw CryptographicException.
        /// </summary>
        public abstract LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo);

        /// <summary>
        /// The wizard step that signs in with this provider.
        /// </summary>
        public abstract ILoginHandler CreateLoginHandler(ActionCenter actionCenter, ControllerLoginApi controllerLoginApi,
            ProviderHandlerFactory providerHandlerFactory, ISettingsManager settingsManager, ISecureStorage secureStorage, LoginData loginData);

        /// <summary>
        /// Null for a type no kind here supports.
        /// </summary>
        public static IdentityProvider CreateDefaultProviderFromType(string name, string displayName, bool isDefault, string type, string redirectUrl, Guid? id = null)
        {
            if (string.Equals(type, CredentialProvider.ProviderType, StringComparison.OrdinalIgnoreCase))
            {
                return new CredentialProvider(name, displayName, isDefault, type, redirectUrl, id);
            }

            if (string.Equals(type, CertificateIdentityProvider.ProviderType, StringComparison.OrdinalIgnoreCase))
            {
                return new CertificateIdentityProvider(name, displayName, isDefault, type, redirectUrl, id);
            }

            if (string.Equals(type, SamlProvider.ProviderType, StringComparison.OrdinalIgnoreCase))
            {
                return new SamlProvider(name, displayName, isDefault, type, redirectUrl, id);
            }

            return null;
        }

        public override string ToString()
        {
            return $"Name: {Name}, DisplayName: {DisplayName}, Type: {Type}, Default: {IsDefault}, Id: {Id}";
        }
    }
}
