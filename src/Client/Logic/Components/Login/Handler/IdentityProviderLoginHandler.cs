/*
 * Runs the identity-provider step of login. CheckPrerequisites fetches the provider list from the
 * controller and turns API-version, certificate and IO failures into ErrorMessageException. It
 * also applies the default remember-me setting to every provider that supports it.
 * DefaultActionData finishes at once if login data names a provider that can be found. Otherwise
 * it preselects the preferred or the previously saved provider. HandleInput resolves a typed name
 * or the list selection, copies the stored provider's settings, records the choice in login data,
 * settings and the action center, and finishes at SelectedProvider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Resources;
using Shared.Debug;
using Shared.Openssl.Exceptions;
using ClientExtensions = Shared.Extensions.ClientExtensions;

namespace Shared.Client.Logic.Components.Login.Handler
{
    public class IdentityProviderLoginHandler : LoginHandler<IdentityProviderLoginAction>
    {
        private readonly IControllerLoginApi _controllerLoginApi;
        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// Filled by CheckPrerequisites; FindProvider copes with null and then asks the controller
        /// API directly.
        /// </summary>
        private List<IdentityProvider> _providers;
        /// <summary>
        /// The preferred and saved providers are read once in the constructor, so later changes to
        /// the settings are not seen by this handler.
        /// </summary>
        private readonly IdentityProvider _storedProvider;
        private readonly string _preferredProvider;
        private readonly LoginData _loginData;

        public IdentityProviderLoginHandler(IActionCenterProvider actionCenter,
            IControllerLoginApi controllerLoginApi, ISettingsManager settingsManager, LoginData loginData) : this(
            new IdentityProviderLoginAction(), actionCenter, controllerLoginApi, settingsManager, loginData)
        {
        }

        public IdentityProviderLoginHandler(IdentityProviderLoginAction loginAction, IActionCenterProvider actionCenter,
            IControllerLoginApi controllerLoginApi, ISettingsManager settingsManager, LoginData loginData) : base(
            loginAction, actionCenter)
        {
            _controllerLoginApi = controllerLoginApi;
            _settingsManager = settingsManager;
            _preferredProvider = _settingsManager.PreferredProvider;
            _storedProvider = _settingsManager.GetSelectedProvider();
            _loginData = loginData;
        }


        public override void CheckPrerequisites()
        {
            try
            {
                _providers = _controllerLoginApi.GetProviders();
            }
            catch (ApiVersionIncompatibleException e)
            {
                Log.Error(
                    $"Incompatible API version with controller '{_loginData.ControllerUrl}'. Details: {e.Message}]");
                // Only the certificate failure passes true as the second argument.
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError, false);
            }
            catch (CertificateInvalidException e)
            {
                Log.Error(
                    $"SSL certificate of controller {_loginData.ControllerUrl} was not accepted. Details: {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InvalidCertificateError, true);
            }
            catch (IOException e)
            {
                Log.Error(
                    $"Retrieving providers from controller '{_loginData.ControllerUrl}' has failed. Details: {e.Message}");
                // For IO failures the raw exception message becomes the user-facing error.
                throw new ErrorMessageException(e.Message, false);
            }

            SetProviderDefaultOptions(_providers);
        }

        private void SetProviderDefaultOptions(List<IdentityProvider> providers)
        {
            // A null list is treated as empty, and providers that do not implement IRememberMe are
            // left unchanged.
            foreach (var provider in providers ?? new List<IdentityProvider>())
            {
                (provider as IRememberMe)?.SetRememberMe(_settingsManager.DefaultRememberMe);
            }
        }

        protected override void DefaultActionData(IdentityProviderLoginAction loginAction)
        {
            ActionCenter.AppSettings.Profile.Providers = _providers;

            loginAction.Providers = _providers;
            // This relies on the controller URL step having already set ControllerUrl in login
            // data.
            loginAction.ControllerUrl = _loginData.ControllerUrl.Url;

            IdentityProvider provider = null;

            // A provider name in login data comes from a login profile; if no provider with that
            // name is found, normal preselection follows.
            if (_loginData.IdentityProviderName != null)
            {
                var profileProvider = FindProvider(_loginData.IdentityProviderName);

                if (profileProvider != null)
                {
                    HandleProfileProvider(loginAction, profileProvider);
                    return;
                }
            }

            if (_storedProvider is { })
            {
                // The saved provider is matched by Name first and then by DisplayName.
                provider = FindProvider(_storedProvider.Name) ?? FindProvider(_storedProvider.DisplayName);
            }

            var hasPreviousProvider = provider is { };
            var preferredProvider = FindProvider(_preferredProvider);
            var hasPreferredProvider = preferredProvider is {};

            // The preferred provider wins in the service or when there is no previous one;
            // otherwise the previous one is used. For example, outside the service with both
            // found, the previous provider is selected.
            if ((hasPreferredProvider && _settingsManager.IsService) || (hasPreferredProvider && !hasPreviousProvider))
            {
                loginAction.SelectListProvider = preferredProvider;
            }
            else if (hasPreviousProvider)
            {
                loginAction.SelectListProvider = provider;
            }
            else
            {
                loginAction.SelectListProvider = null;
            }

            // Save to config in memory - not too important if user cancels, but it's needed for CurrentProfile
            ActionCenter.AppSettings.Profile.SelectedProvider = loginAction.SelectListProvider;
        }

        protected override string AutoLoginText(IdentityProviderLoginAction loginAction)
        {
            return DisplayMessages.AutoLoginIdpStatusMessage;
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            // The allowAutoLogin argument is ignored; a saved or preferred provider is enough,
            // except in the service, where the configured provider answers.
            return !_settingsManager.IsService && (_storedProvider is { } || !string.IsNullOrEmpty(_preferredProvider));
        }

        protected override void RemoveErrorMessages(IdentityProviderLoginAction loginAction)
        {
            loginAction.ValidationError = null;
        }

        protected override void HandleInput(IdentityProviderLoginAction loginAction)
        {
            IdentityProvider provider;
            try
            {
                // A typed name takes priority over the list selection. The lookup is guarded
                // because FindProvider may call the controller API.
                provider = !string.IsNullOrEmpty(loginAction.SelectedProviderName) ?
                    FindProvider(loginAction.SelectedProviderName) :
                    loginAction.SelectListProvider;
            }
            catch (Exception e)
            {
                Log.Error($"Validating identity provider '{loginAction.SelectedProviderName}' has failed. Reason: {e.Message}");
                loginAction.ErrorMessage =
                    new ErrorMessage(DisplayMessages.InternalError);
                RequestNewInput(loginAction);
                return;
            }

            // A missing name with no list selection only shows the dialog again; an unknown name
            // gets a validation error.
            if (provider is null)
            {
                // A null or empty name and no list selection means no choice yet; an unknown name
                // gets a validation error instead.
                if (string.IsNullOrEmpty(loginAction.SelectedProviderName))
                {
                    // Nothing provided, just display the dialog
                    RequestNewInput(loginAction);
                    return;
                }

                Log.Info($"Provider '{loginAction.SelectedProviderName}' could not be found.");
                loginAction.ValidationError = DisplayMessages.InvalidIdentityProvider;
                RequestNewInput(loginAction);
                return;
            }

            loginAction.SelectListProvider = provider;
            // Has to be copied in case it is forced by arguments in which case nothing is saved 
            provider.CopySettings(_storedProvider);
            _loginData.IdentityProvider = provider;
            _settingsManager.SetSelectedProvider(provider);
            ActionCenter.IdentityProviderName = provider.DisplayName;
            Log.Info($"Provider '{provider.DisplayName}' selected.");
            Finish(provider);
        }

        private void HandleProfileProvider(IdentityProviderLoginAction loginAction, IdentityProvider provider)
        {
            loginAction.SelectListProvider = provider;
            // Has to be copied in case it is forced by arguments in which case nothing is saved 
            provider.CopySettings(_storedProvider);
            _loginData.IdentityProvider = provider;
            _settingsManager.SetSelectedProvider(provider);
            ActionCenter.IdentityProviderName = provider.DisplayName;
            // Clearing the name makes the profile provider apply once; a later pass through
            // DefaultActionData uses normal preselection.
            _loginData.IdentityProviderName = null;
            // Tells the UI to go straight to authentication without showing the list.
            loginAction.GotoAuthentication = true;
            Log.Info($"Provider '{provider.DisplayName}' selected from LoginProfile.");
            Finish(provider);
        }

        private IdentityProvider FindProvider(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            // Searches the fetched list under any of a provider's names first, then falls back to
            // asking the controller by name, which also covers names missing from the list.
            return (_providers is null ? null : ClientExtensions.GetProviderFromAnyName(_providers, name)) ??
                _controllerLoginApi.FetchIdentityProviderByName(name);
        }

        protected override void HandleCancel(IdentityProviderLoginAction loginAction)
        {
            // Cancelling returns to the controller URL step.
            Finish(LoginState.ControllerUrl);
        }

        /// <summary>
        /// This overload saves the provider list and the selection to the in-memory profile, then
        /// finishes at SelectedProvider.
        /// </summary>
        private void Finish(IdentityProvider selectedProvider)
        {
            // Save to config in memory - not too important if user cancels, but it's needed for CurrentProfile
            ActionCenter.AppSettings.Profile.Providers = _providers;
            ActionCenter.AppSettings.Profile.SelectedProvider = selectedProvider;
            Finish(LoginState.SelectedProvider);
        }
    }
}
