/*
 * Runs the client's periodic work with the controller: connecting, renewing the claims token,
 * fetching entitlement tokens, checking for the next CA certificate and getting a VPN certificate.
 * Each Process call does at most one pass through InternalProcess. That pass first picks the next
 * step from the token validities into _tokenUpdateStatus, then runs whichever steps that status
 * and the connection state allow. Failures are logged and leave a backoff timeout running, so the
 * next pass waits. Some outcomes raise OnLogout instead. A user-facing renewal is handed to a
 * provider handler, and its callback moves the state on to a claims token update.
 */
using System;
using System.Security.Cryptography;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Http.Exceptions;
using Shared.Base.Types;
using Shared.Client.Resources;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Openssl.Exceptions;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Factory;
using Shared.Client.Logic.Exceptions;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Handles tasks related to controller access
    /// </summary>
    public class ControllerLogic
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isService">Indicates whether instance is the service logic or GUI logic</param>
        /// <param name="controllerUrl">controller connection url</param>
        /// <param name="identityProvider">identity provider</param>
        /// <param name="controllerApi">controller http api</param>
        /// <param name="deviceInfo">client device information</param>
        /// <param name="actionCenter">ui action center</param>
        /// <param name="providerHandlerFactory">provider handler factory</param>
        /// <param name="tokenProvider">token provider</param>
        /// <param name="certificateProvider">certificate provider</param>
        public ControllerLogic(bool isService, ControllerUrl controllerUrl, IdentityProvider identityProvider,
            ControllerApi controllerApi, DeviceInfo deviceInfo,
            ActionCenter actionCenter, ProviderHandlerFactory providerHandlerFactory, ITokenProvider tokenProvider, 
            ICertificateProvider certificateProvider)
        {
            _isService = isService;
            _controllerUrl = controllerUrl;
            _identityProvider = identityProvider;
            _controllerApi = controllerApi;
            _actionCenter = actionCenter;
            _providerHandlerFactory = providerHandlerFactory;
            _tokenProvider = tokenProvider;
            _deviceInfo = deviceInfo;
            // Both validities start as Valid, so the first pass picks no token update until the
            // token provider reports a different validity.
            Status = LogicStatus.Working;

            _tokenProvider.ClaimsTokenValidity = TokenValidity.Valid;
            _tokenProvider.EntitlementTokensValidity = TokenValidity.Valid;

            // While the behavior stays Normal after a failed pass, Process returns early until
            // HasTimedOut reports true, which spaces out retries.
            _controllerTimeout = TimeoutSettings.CreateBackoffTimeout();
            _controllerTimeout.TimeoutBehavior = Timeout.Behavior.Inactive;

            _certificateProvider = certificateProvider;
        }

        /// <summary>
        /// current status
        /// </summary>
        public LogicStatus Status { get; private set; }

        /// <summary>
        /// event: controller logic requests logout
        /// </summary>
        public event LogoutDelegate OnLogout;

        /// <summary>
        /// Listens to controller password expiry warning
        /// </summary>
        public PasswordWarningContract PasswordWarning { get; private set; }
        
        /// <summary>
        /// Reset information about password expiry warning
        /// </summary>
        public void ClearPasswordWarning()
        {
            // A later successful claims token update sets the warning again from the controller's
            // result.
            PasswordWarning = null;
        }

        /// <summary>
        /// cleanup
        /// </summary>
        public void Dispose()
        {
            // The handler is null unless an interactive token renewal has been started and not yet
            // cleaned up.
            _renewTokenProviderHandler?.CleanUp();
            _controllerApi.CleanUp();
        }

        /// <summary>
        /// Handles token and certificate updates with the controller.
        /// </summary>
        public void Process(Time currentTime)
        {
            // Also set when the call returns early below, so Idle is reported only between a
            // successful pass and the next call.
            Status = LogicStatus.Working;
            if (_controllerTimeout.HasTimedOut(currentTime) == false)
            {
                return;
            }

            try
            {
                // The timeout is armed before the work starts, so an exception leaves it active
                // and later calls are skipped until it expires. Only a pass that completes makes
                // it inactive again.
                _controllerTimeout.ActivateTimeout(currentTime, Timeout.Behavior.Normal);
                InternalProcess(_controllerUrl, _identityProvider);
                _controllerTimeout.TimeoutBehavior = Timeout.Behavior.Inactive;
                Status = LogicStatus.Idle;
            }
            catch (CertificateInvalidException exception)
            {
                Log.Error(
                    $"SSL certificate of controller '{_controllerUrl}' is not accepted. Will check next CA certificate. Reason: {exception.Message}");
                // The next pass sees this flag at the start of InternalProcess and tries to
                // migrate to the next CA certificate.
                _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NextCaCert;
            }
            catch (HttpNotAcceptableException exception)
            {
                // This is the only handler that throws, so an incompatible API version ends up
                // with the caller of Process.
                throw new ApiVersionIncompatibleException(exception.Message, exception);
            }
            catch (HttpPreconditionFailedException)
            {
                Log.Info($"On-boarding failure during claims token renewal at '{_controllerUrl}'. Will logout.");
                // Raises OnLogout with false and an on-boarding message; no token state is changed
                // here.
                OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.OnBoardingRequired));
            }
            catch (HttpInternalServerError exception)
            {
                // Exceptions rethrown by InternalProcess's retry filters end up in these handlers.
                // They are only logged, and the armed timeout delays the retry.
                Log.Error($"Internal Server Error (HTTP 500) received from controller '{_controllerUrl}'. Message: {exception.Message}");
            }
            catch (HttpException exception)
            {
                Log.Error($"Request to controller '{_controllerUrl}' has been rejected. Reason: {exception.Message}");
            }
            catch (System.IO.IOException exception)
            {
                Log.Error($"Connection to controller '{_controllerUrl}' has failed. Reason: {exception.Message}");
            }
            catch (FormatException exception)
            {
                Log.Error($"JSON parsing error. {exception}");
            }
        }

        /// <summary>
        /// The handler is created fresh each time. When renewal finishes, its callback copies the
        /// provider settings into _identityProvider and sets UpdateClaimsToken, so the next pass
        /// requests a claims token with the new settings.
        /// </summary>
        private void StartTokenRenewal(int timeLeft)
        {
            _renewTokenProviderHandler = _providerHandlerFactory.CreateProviderHandler(_actionCenter, _identityProvider);
            _renewTokenProviderHandler.RenewToken(timeLeft, () =>
            {
                _identityProvider.CopySettings(_renewTokenProviderHandler.Provider);
                _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
            }, true);
        }

        /// <summary>
        /// A typical sequence is NoUpdate, then RefreshClaimsToken or StartTokenRenewal (then
        /// TokenRenewalOngoing), then UpdateClaimsToken, then UpdateEntitlement, then NoUpdate.
        /// </summary>
        private enum TokenUpdateStatus
        {
            NoUpdate,
            UpdateEntitlement,
            UpdateClaimsToken,
            StartTokenRenewal,
            TokenRenewalOngoing,
            RefreshClaimsToken
        };

        /// <summary>
        /// Consecutive failed passes allowed in the non-service instance before it logs out.
        /// Successes and 401 responses reset the count.
        /// </summary>
        private const int MaxTokenUpdateRetries = 5;

        private void InternalProcess(ControllerUrl controllerUrl, IdentityProvider selectedProvider)
        {
            // After a successful migration to the next CA certificate, the claims token is marked
            // Expired, so a new one is requested in this pass or a later one.
            if (_certificateProvider.CertificationForceUpdate == CertificationForceUpdate.NextCaCert &&
                _controllerApi.MigrateNextCaCertificate(controllerUrl))
            {
                _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
            }

            // The handler null check keeps a second handler from being started while one still
            // exists. TokenRenewalOngoing keeps the choice below from running until the callback
            // changes the status.
            if (_tokenUpdateStatus == TokenUpdateStatus.StartTokenRenewal && _renewTokenProviderHandler == null)
            {
                _tokenUpdateStatus = TokenUpdateStatus.TokenRenewalOngoing;
                // This reads the current claims token, so one must exist when an interactive
                // renewal starts.
                int timeLeft = _tokenProvider.GetRevocationTime(_tokenProvider.ClaimsToken.Info.TokenId);
                StartTokenRenewal(timeLeft);
            }

            var claimsTokenValidity = _tokenProvider.ClaimsTokenValidity;
            // A new step is chosen only from NoUpdate, so a sequence already under way is never
            // overridden. NeedsRefresh gets a refresh, a provider needing UI gets an interactive
            // renewal, and any other provider gets a direct update.
            if (claimsTokenValidity != TokenValidity.Valid && _tokenUpdateStatus == TokenUpdateStatus.NoUpdate)
            {
                if (claimsTokenValidity == TokenValidity.NeedsRefresh)
                {
                    _tokenUpdateStatus = TokenUpdateStatus.RefreshClaimsToken;
                }
                else if (selectedProvider.RequireUiAction())
                {
                    _tokenUpdateStatus = TokenUpdateStatus.StartTokenRenewal;
                }
                else
                {
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
            }

            // Entitlement tokens are considered only when no claims token step is pending, so the
            // claims token always comes first.
            if (_tokenProvider.EntitlementTokensValidity != TokenValidity.Valid && _tokenUpdateStatus == TokenUpdateStatus.NoUpdate)
            {
                _tokenUpdateStatus = TokenUpdateStatus.UpdateEntitlement;
            }

            // Initialization ends the pass; every later step checks IsInitialized and waits for
            // the next call.
            if (ShouldInitialize())
            {
                Log.Info("Initializing controller client.");
                _controllerApi.ReinitializeFetcher(controllerUrl, ControllerFetcherFactory.SupportedApi);
                return;
            }
            else if (ShouldRefreshClaimsToken(_identityProvider))
            {
                Log.Info("Refreshing claims token.");

                try
                {
                    // A refresh needs an initialized API and a non-null provider. On success the
                    // status goes straight back to NoUpdate, and entitlement tokens are fetched
                    // only if their own validity asks for it.
                    var result = _controllerApi.CoreApi.RefreshClaimsToken(_tokenProvider.ClaimsToken);
                    
                    Log.Info($"Refresh succeeded. Claims Token: [{result.Info}]");
                    _tokenProvider.ClaimsToken = result;

                    _tokenUpdateStatus = TokenUpdateStatus.NoUpdate;
                }
                catch (HttpNotFoundException)
                {
                    // Every failure here sets UpdateClaimsToken, and the claims update block below
                    // is not part of the else chain, so the fallback runs in this same pass.
                    Log.Info("Controller doesn't support claims token refresh. Will get a new one.");
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
                catch (HttpUnauthorizedException)
                {
                    Log.Info("Controller didn't accept the claims token either. Will get a new one.");
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
                catch (HttpException exception)
                {
                    // Any other HTTP failure takes the same fallback of requesting a new claims
                    // token.
                    Log.Warn("Unexpected HTTP response from the controller while refreshing the claims token. Reason: " + exception.Message);
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
            }

            if (ShouldUpdateClaimsToken(_identityProvider))
            {
                try
                {
                    // The controller reply carries the password expiry warning that is exposed
                    // through PasswordWarning.
                    var result = _controllerApi.UpdateClaimsToken(_deviceInfo,selectedProvider);
                    PasswordWarning = result.PasswordWarning;
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
                    // The entitlement step further down can run in this same pass, as long as a
                    // claims token is present by then.
                    _tokenUpdateStatus = TokenUpdateStatus.UpdateEntitlement;

                    // Force the check on next controller connection, instead of waiting for the renewal
                    _checkNextCaCertificate = true;

                    // The handler is dropped so that a later StartTokenRenewal can create a fresh
                    // one at the start of a pass.
                    _renewTokenProviderHandler?.CleanUp();
                    _renewTokenProviderHandler = null;
                }
                catch (HttpUnauthorizedException)
                {
                    // If a renewal handler still exists, the StartTokenRenewal check at the top is
                    // skipped. The existing handler shows the error, and its callback later sets
                    // UpdateClaimsToken again.
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;

                    Log.Warn($"Authentication to '{controllerUrl}' failed while renewing claims token. Prompting user to re-authenticate.");

                    _tokenUpdateStatus = TokenUpdateStatus.StartTokenRenewal;

                    _renewTokenProviderHandler?.DisplayErrorMessage(new ErrorMessage(_identityProvider.AuthenticationFailureMessage));
                }
                catch (ArgumentException exception)
                {
                    Log.Warn($"Claims token update failed. {exception.Message}");

                    // The exception message is appended to the administrator message shown at
                    // logout, and the rest of the pass is skipped.
                    OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.PleaseContactYourAdministrator + $" ({exception.Message})"));
                    return;
                }
                catch (Exception
                           exception) when (exception is CryptographicException ||
                                            exception is HttpSeeOtherException)
                {
                    // A cryptographic failure or a 303 redirect both lead to interactive renewal.
                    // For a redirect, the target location is first passed to the handler, if one
                    // exists.
                    Log.Info($"Authentication to '{controllerUrl}' has been redirected to an external SAML provider while renewing claims token. Prompting user to re-authenticate.");

                    _tokenUpdateStatus = TokenUpdateStatus.StartTokenRenewal;

                    if (exception is HttpSeeOtherException seeOther)
                    {
                        _renewTokenProviderHandler?.SeeOther(seeOther.Location);
                    }

                    _renewTokenProviderHandler?.DisplayErrorMessage(new ErrorMessage(exception.Message));
                }
                catch (Exception exception)
                        when (_isService == false &&
                              _tokenProvider.ClaimsTokenValidity == TokenValidity.Expired &&
                              (exception is System.IO.IOException || exception is HttpException))
                {
                    // The filter matches only in the GUI instance, with an Expired claims token
                    // and an I/O or HTTP failure. Other exceptions of these kinds skip this
                    // handler and reach Process. Starting from 5, the fifth consecutive failure
                    // brings the count to 0 and raises OnLogout.
                    _tokenUpdateRetriesLeft--;
                    if (_tokenUpdateRetriesLeft <= 0)
                    {
                        Log.Info($"Claims token could not be updated after {MaxTokenUpdateRetries} retries. Logging out.");
                        OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.ControllerConnectionError));
                    }

                    _renewTokenProviderHandler?.DisplayErrorMessage(new ErrorMessage(exception.Message));
                    // Rethrown even after logout, so Process logs it and the backoff timeout stays
                    // armed.
                    throw;
                }
            }

            if (ShouldUpdateEntitlementToken())
            {
                try
                {
                    var result = _controllerApi.UpdateEntitlementTokens();
                    // An empty token list triggers logout and ends the pass, so the CA and VPN
                    // steps do not run.
                    if (result.Tokens.Count == 0)
                    {
                        OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.NoEntitlementToken));
                        return;
                    }

                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
                    
                    if (_tokenUpdateStatus == TokenUpdateStatus.UpdateEntitlement)
                        _tokenUpdateStatus = TokenUpdateStatus.NoUpdate;
                }
                catch (HttpUnauthorizedException)
                {
                    // A rejected entitlement request means the claims token is no longer accepted.
                    // It is marked Expired and UpdateClaimsToken is set, which runs on the next
                    // pass because that block is already behind.
                    _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;

                    Log.Info($"Entitlement token request to controller '{controllerUrl}' has been rejected. " +
                                "Claims token will be updated.");

                    // Force claims token renewal
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;

                    _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                }
                catch (Exception
                exception) when (_isService == false &&
                               _tokenProvider.EntitlementTokensValidity == TokenValidity.Expired &&
                               (exception is System.IO.IOException || exception is HttpException))
                {
                    // Same retry rule as the claims token, but the filter checks the entitlement
                    // token validity. The retry counter is shared between both steps.
                    _tokenUpdateRetriesLeft--;
                    if (_tokenUpdateRetriesLeft <= 0)
                    {
                        Log.Info($"Entitlement token could not be renewed after {MaxTokenUpdateRetries} retries. Logging out.");
                        OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.ControllerConnectionError));
                    }
                    throw;
                }
            }

            if (ShouldCheckNextCaCertificate())
            {
                // The claims token is passed along, so this step waits for one. The flag starts
                // true and is set again after each successful claims update.
                _certificateProvider.RetrieveNextCaCertificate(controllerUrl, _controllerApi.CoreApi, _tokenProvider.ClaimsToken);
                _checkNextCaCertificate = false;
            }

            if (ShouldUpdateVpnCertificate())
            {
                // Requested when no VPN certificate exists or a forced VPN update is flagged. This
                // needs a claims token that is not Expired, as checked by
                // ShouldUpdateVpnCertificate.
                _controllerApi.UpdateVpnCertificate(_controllerUrl);
            }
        }

        private bool ShouldInitialize()
        {
            // Every other step requires IsInitialized, so nothing happens until a controller URL
            // and a CA certificate are both available.
            return _controllerApi.IsInitialized == false && _controllerUrl != null && _certificateProvider.CaCertificate != null;
        }

        private bool ShouldRefreshClaimsToken(IdentityProvider selectedProvider)
        {
            // A null provider blocks the refresh even when the status asks for it.
            if (_controllerApi.IsInitialized == false || selectedProvider == null)
            {
                return false;
            }
            return _tokenUpdateStatus == TokenUpdateStatus.RefreshClaimsToken;
        }

        private bool ShouldUpdateClaimsToken(IdentityProvider selectedProvider)
        {
            if (_controllerApi.IsInitialized == false || selectedProvider == null)
            {
                return false;
            }
            return _tokenUpdateStatus == TokenUpdateStatus.UpdateClaimsToken;
        }

        private bool ShouldUpdateEntitlementToken()
        {
            // A claims token must exist, since the entitlement request depends on it.
            if (_controllerApi.IsInitialized == false || _tokenProvider.ClaimsToken == null)
            {
                return false;
            }
            return _tokenUpdateStatus == TokenUpdateStatus.UpdateEntitlement;
        }

        private bool ShouldUpdateVpnCertificate()
        {
            if (_controllerApi.IsInitialized == false)
            {
                return false;
            }

            // An existing VPN certificate is replaced only when the certificate provider flags a
            // VPN update.
            if (_certificateProvider.VpnCertificate != null &&
                _certificateProvider.CertificationForceUpdate != CertificationForceUpdate.VpnCert)
            {
                return false;
            }

            if (_tokenProvider.ClaimsToken == null)
            {
                return false;
            }

            // NeedsRefresh still allows a VPN request; only an Expired claims token blocks it.
            return _tokenProvider.ClaimsTokenValidity != TokenValidity.Expired;
        }

        private bool ShouldCheckNextCaCertificate()
        {
            if (_controllerApi.IsInitialized == false || _tokenProvider.ClaimsToken == null)
            {
                return false;
            }
            return _checkNextCaCertificate;
        }

        private readonly ControllerUrl _controllerUrl;
        private readonly bool _isService;
        private readonly IdentityProvider _identityProvider;
        /// <summary>
        /// Starts as NoUpdate, the default value of the enum.
        /// </summary>
        private TokenUpdateStatus _tokenUpdateStatus;
        private readonly ActionCenter _actionCenter;
        private readonly ProviderHandlerFactory _providerHandlerFactory;
        /// <summary>
        /// Non-null only while an interactive renewal handler exists; it is cleared after a
        /// successful claims token update.
        /// </summary>
        private ProviderHandler _renewTokenProviderHandler;
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly Timeout _controllerTimeout;
        private readonly DeviceInfo _deviceInfo;
        private readonly ControllerApi _controllerApi;
        /// <summary>
        /// Shared by the claims and entitlement retry paths.
        /// </summary>
        private int _tokenUpdateRetriesLeft = MaxTokenUpdateRetries;
        /// <summary>
        /// Starts true so the first pass after initialization with a claims token checks for the
        /// next CA certificate.
        /// </summary>
        private bool _checkNextCaCertificate = true;
    }
}
