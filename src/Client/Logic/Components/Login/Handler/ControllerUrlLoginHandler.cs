/*
 * Runs the controller-URL step of login. DefaultActionData fills the field either from a URL given
 * at start-up or from the saved URL plus a SPA config in secure storage, and it converts an
 * old-style stored config to the new format. HandleInput normalizes the submitted text and
 * registers the controller through the login API. Only after the API accepts it does HandleInput
 * save the URL, login data and SPA config. It then checks the controller's CA certificate against
 * any fingerprint in the URL and moves to TrustCertificate or IdentityProvider. _spa is loaded
 * while prefilling and read again when the user submits.
 */
using System;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Client.Spa;
using Shared.Client.Url;
using Shared.Debug;
using Shared.Openssl.Exceptions;

namespace Shared.Client.Logic.Components.Login.Handler
{
    public class ControllerUrlLoginHandler : LoginHandler<ControllerUrlLoginAction>
    {
        private readonly IControllerLoginApi _controllerLoginApi;
        private readonly ISettingsManager _settingsManager;
        private readonly ISecureStorage _secureStorage;
        private readonly LoginData _loginData;
        /// <summary>
        /// When non-empty, this URL replaces the saved one and DefaultActionData skips the stored
        /// SPA config lookup.
        /// </summary>
        private readonly string _providedControllerUrl;
        private Uri _storedControllerUrl;
        /// <summary>
        /// SPA config from storage or from user input; when it is null, HandleInput builds the
        /// ControllerUrl with SpaConfig.BuiltIn() instead.
        /// </summary>
        private SpaConfig _spa;
        /// <summary>
        /// True when the saved URL already carries its config or when a one-time CA fingerprint was
        /// used; it stops DefaultActionData from adding the "/…..." hint to the display string.
        /// </summary>
        private bool _gotFullUrl;

        public ControllerUrlLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, ISettingsManager settingsManager, ISecureStorage secureStorage, LoginData loginData, string providedControllerUrl) : base(actionCenter)
        {
            _controllerLoginApi = controllerLoginApi;
            _settingsManager = settingsManager;
            _secureStorage = secureStorage;
            _loginData = loginData;
            _providedControllerUrl = providedControllerUrl;
        }

        protected override void DefaultActionData(ControllerUrlLoginAction loginAction)
        {
            if (!string.IsNullOrEmpty(_providedControllerUrl))
            {
                // Forced (usually from init-login CLI call)
                loginAction.ControllerUrlDisplayString = _providedControllerUrl;
                // The config part returned through the out parameter is dropped here; HandleInput
                // normalizes the display string again and parses it on submit.
                loginAction.ControllerUrl =
                    UrlFormatter.NormalizedControllerUrl(loginAction.ControllerUrlDisplayString,
                        out _);
            }
            else
            {
                // Prefilled from the saved settings; the service's configured URL replaces it
                _storedControllerUrl = _settingsManager.ControllerUrl;

                // GetUrlConfig finds a config string inside the saved URI itself, so the display
                // string already shows it in full.
                if (HasConfig(_storedControllerUrl))
                {
                    _gotFullUrl = true;
                }

                loginAction.ControllerUrl = _storedControllerUrl;
                loginAction.ControllerUrlDisplayString = UrlFormatter.UserifyControllerUrl(loginAction.ControllerUrl);
            }

            if (loginAction.ControllerUrl != null)
            {
                loginAction.HasSavedUrl = true;
            }

            // A provided URL never loads the stored SPA config, so _spa stays null until the user
            // submits text that contains a config.
            if (!string.IsNullOrEmpty(_providedControllerUrl) || loginAction.ControllerUrl == null)
            {
                // No stored controller URL, nothing more to do
                return;
            }

            // If the controller URL is known, check if a full URL needs to be prefilled in the text field
            var spaConfig = _secureStorage.GetSpaConfig();

            if (string.IsNullOrEmpty(spaConfig))
            {
                // No stored SPA config
                return;
            }

            Log.Info("Received a SPA config from storage. Parsing..");
            _spa = SpaUtil.ParseSpa(spaConfig);
            if (_spa == null)
            {
                // Fall back to try parse the old style config
                Log.Info("Trying to parse old style config.");
                // Reached only when the new-format parse returns null; a failed legacy parse also
                // leaves _spa null.
                _spa = UrlFormatter.ParseUrlConfig(spaConfig)?.Spa;
                if (_spa != null)
                {
                    // Save it as new style config
                    Log.Info("Migrating to new SPA config.");
                    // Rewriting storage in the new format lets the next ParseSpa call succeed
                    // without this fallback.
                    SpaUtil.StoreSpa(_secureStorage, _spa);
                }
            }
            
            // _spa has already been loaded at this point, so HandleInput still uses it even though
            // the display string is left unchanged.
            if (_gotFullUrl)
            {
                return;
            }

            if (_spa is { } && loginAction.ControllerUrl != null)
            {
                // Appends only the left part of the key and "...". If the user submits this text
                // unchanged, IsPlaceHolder recognizes the config part and the loaded _spa is kept
                // rather than parsed again.
                loginAction.ControllerUrlDisplayString = $"{loginAction.ControllerUrlDisplayString}/{UrlFormatter.GetLeftSpaPart(_spa.Key)}...";
            }
        }
        

        protected override string AutoLoginText(ControllerUrlLoginAction loginAction)
        {
            // The display string may already end in the "..." SPA hint, and that hint appears in
            // the status message.
            return string.Format(
                DisplayMessages.AutoLoginControllerUrlStatusMessage,
                UrlFormatter.UserifyControllerUrl(loginAction.ControllerUrlDisplayString));
        }

        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            // The allowAutoLogin argument is ignored; auto login depends only on having a stored
            // or provided URL. The service never submits the saved URL: its configuration answers.
            return !_settingsManager.IsService && (_settingsManager.ControllerUrl != null || !string.IsNullOrEmpty(_providedControllerUrl));
        }

        protected override void RemoveErrorMessages(ControllerUrlLoginAction loginAction)
        {
            loginAction.ControllerErrorMessage = null;
        }

        protected override void HandleInput(ControllerUrlLoginAction loginAction)
        {
            // RemoveSpaKeyAndUrlFromUi resets this flag, so the next submission is handled as a
            // normal URL.
            if (loginAction.ClearControllerUrl)
            {
                RemoveSpaKeyAndUrlFromUi(loginAction);
                RequestNewInput(loginAction);
                return;
            }

            // url is null for text that cannot be normalized; spaConfig receives any config
            // portion found in the typed text.
            var url = UrlFormatter.NormalizedControllerUrl(loginAction.ControllerUrlDisplayString, out var spaConfig);
            string caCertificatePem = null;

            if (url == null)
            {
                var errorMessage = DisplayMessages.InvalidControllerUrl;
                // Text that parses as a bare IPv6 host is rejected as a URL, so the error also
                // tells the user that brackets are missing.
                if (Uri.CheckHostName(loginAction.ControllerUrlDisplayString) == UriHostNameType.IPv6)
                {
                    errorMessage += " " + DisplayMessages.MissingIpV6Brackets;
                }

                loginAction.ControllerErrorMessage = new ErrorMessage(errorMessage);
                RequestNewInput(loginAction);
                return;
            }

            // Provided controller URL from the command line takes priority
            // Provided CA fingerprint from the command line also takes priority
            if (!string.IsNullOrEmpty(ActionCenter.OneTimeCaFingerprint))
            {
                loginAction.CaFingerprint = ActionCenter.OneTimeCaFingerprint;
                // Clearing the one-time fingerprint means it applies only to the first submission.
                ActionCenter.OneTimeCaFingerprint = null;
                _gotFullUrl = true;
            }

            // A placeholder such as "abcd..." (4 + 3 = 7 characters) is the hint from
            // DefaultActionData, not a real config, so _spa is left as it is.
            if (!string.IsNullOrEmpty(spaConfig) && !IsPlaceHolder(spaConfig))
            {
                Log.Info("Received a new URL config from user. Parsing..");
                var config = UrlFormatter.ParseUrlConfig(spaConfig);

                // When parsing fails, _spa, the fingerprint and the selected provider all stay
                // unchanged.
                if (config is { })
                {
                    _spa = config.Spa;
                    // Make sure a previously selected provider is no longer valid
                    _loginData.FromUrlConfig(config);
                    // A new URL config can change the available providers, so the saved provider
                    // selection is cleared.
                    _settingsManager.SelectedProvider = null;
                    loginAction.CaFingerprint = config.CaFingerprint;
                }
            }

            Log.Info($"Setting controller URL to '{url}'.");
            var controllerUrl = new ControllerUrl(url, _spa ?? SpaConfig.BuiltIn());
            try
            {
                // caCertificatePem stays null unless the controller supplies a CA certificate. If
                // this call throws, nothing has been saved yet.
                _controllerLoginApi.SetNewController(controllerUrl, out caCertificatePem);
            }
            catch (ErrorMessageException e)
            {
                // Show both the given error message and device local message
                loginAction.ErrorMessage = e.UiError.GlobalError;
                loginAction.ControllerErrorMessage = e.UiError.LocalError;
                RequestNewInput(loginAction);
                return;
            }

            // These writes happen only after SetNewController has succeeded.
            _settingsManager.ControllerUrl = url;
            // Save to config in memory - not too important if user cancels, but it's needed for CurrentProfile
            ActionCenter.AppSettings.Profile.ControllerUrl = url;

            _loginData.ControllerUrl = controllerUrl;

            // Storage follows _spa, so a null _spa removes any stale config left from an earlier
            // controller.
            if (_spa is { })
            {
                SpaUtil.StoreSpa(_secureStorage, _spa);
            }
            else
            {
                _secureStorage.ClearSpaConfig();
            }

            // The pin check runs only when the controller returned a certificate and the URL, the
            // one-time argument or an earlier config supplied a fingerprint. The URL and SPA
            // config are already saved by this point.
            if (caCertificatePem is { } && !string.IsNullOrEmpty(loginAction.CaFingerprint))
            {
                var receivedFingerprint =
                    TrustCertificateLoginHandler.RetrieveCertificateInfo(caCertificatePem, CertificateInfoType.FingerprintSha256);
                if (receivedFingerprint == loginAction.CaFingerprint)
                {
                    Log.Info("It's a clean setup. Trusting the CA certificate provided from the controller.");
                    _secureStorage.StoreCaCertificate(url.Host, caCertificatePem);
                    // Setting this to null skips the trust prompt below, because the pinned
                    // certificate is already stored.
                    caCertificatePem = null;
                }
                else
                {
                    Log.Warn("The certificate provided by the controller does not match the CA fingerprint in the URL. " +
                             $"Expected: '{loginAction.CaFingerprint}', Received: '{receivedFingerprint}'");
                    loginAction.ControllerErrorMessage =
                        new ErrorMessage(DisplayMessages.InvalidCertificateError);
                    RequestNewInput(loginAction);
                    return;   
                }

            }

            // An unverified certificate is placed in login data for the TrustCertificate step to
            // show.
            if (caCertificatePem is { } && !_secureStorage.VerifyCertificate(caCertificatePem))
            {
                _loginData.NewCertificate = caCertificatePem;
                Finish(LoginState.TrustCertificate);
                return;
            }

            Log.Info("Certificate is already trusted. Moving on..");
            // Reached when no certificate came back, when the fingerprint pinned it, or when
            // storage already verifies it.
            Finish(LoginState.IdentityProvider);
        }

        private static bool IsPlaceHolder(string spaConfig)
        {
            // Example: "abcd..." matches, while "abcde..." and "abc..." do not.
            return spaConfig.Length == 4 + "...".Length && spaConfig.EndsWith("...");
        }

        private static bool HasConfig(Uri controllerUrl)
        {
            return !string.IsNullOrEmpty(UrlFormatter.GetUrlConfig(controllerUrl));
        }

        /// <summary>
        /// Resets every piece of state tied to the previous controller: stored SPA, fingerprint,
        /// settings, in-memory profile and login data.
        /// </summary>
        private void RemoveSpaKeyAndUrlFromUi(ControllerUrlLoginAction loginAction)
        {
            _secureStorage.ClearSpaConfig();
            _spa = null;
            loginAction.HasSavedUrl = false;
            loginAction.ClearControllerUrl = false;
            loginAction.CaFingerprint = null;
            _settingsManager.ControllerUrl = null;
            _settingsManager.SelectedProvider = null;
            // Remove also from the config in memory
            ActionCenter.AppSettings.Profile.ControllerUrl = null;
            _loginData.Clear();
        }

        protected override void HandleCancel(ControllerUrlLoginAction loginAction)
        {
            // Cancelling keeps the flow on the controller URL step.
            Finish(LoginState.ControllerUrl);
        }
    }
}
