/*
 * Keeps one gateway control channel alive and keeps the gateway supplied with the current tokens,
 * driven by periodic Process calls. Process does work only once the reconnect timeout reports it
 * has timed out; it then arms the timeout again and calls ProcessInternal. ProcessInternal
 * replaces a lost channel and then calls ProcessApis, a small state machine that first logs in and
 * then pushes token updates. Token events from the token provider and the untrusted-claims
 * consumer go through NewTokenArrived, which flags the change so the state machine sends the newer
 * tokens. Gateway exceptions are caught in Process and turned into token validity changes, a
 * queued login or a longer wait, while app lists pushed over the channel replace the client app
 * source.
 */
using System;
using System.IO;
using System.Linq;
using Shared.Base.Exceptions;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;
using TimePassed = Shared.Base.Types.TimePassed;

namespace Shared.Client.Logic.Components.Gateway
{
    public class GatewayLogic : IGatewayLogic, IDisposable
    {
        /// <summary>
        /// Receives the parsed app list from each app update pushed over the control channel.
        /// </summary>
        private readonly ClientAppSource _clientAppSource;
        /// <summary>
        /// Extra buffer added to the reconnect timeout after an API version mismatch, in whatever
        /// unit Timeout.AddTimeoutBuffer uses.
        /// </summary>
        private const int TimeoutOnApiIncompatible = 30;

        /// <summary>
        /// Null until ProcessInternal creates a channel, and null again after
        /// DisposeControlChannel; a client found Disconnected is replaced on the next pass.
        /// </summary>
        private IControlChannelClient _controlChannelClient;
        /// <summary>
        /// Requests that are polled across Process calls; null means no request is out, so the next
        /// pass creates one with the tokens current at that moment.
        /// </summary>
        private IControlChannelRequestHandler<bool> _loginRequestHandler, _updateTokensRequestHandler;
        /// <summary>
        /// _waitingClaimsTokenUpdate holds back login after the gateway asked for a new claims
        /// token, until the provider delivers one; _hasIncomingTokenDuringRequest records that a
        /// token arrived after the last request read its tokens.
        /// </summary>
        private bool _waitingClaimsTokenUpdate, _hasIncomingTokenDuringRequest;
        /// <summary>
        /// What ProcessApis does next: Login (full login on the channel), Update (send tokens only)
        /// or Nothing; it starts as Login so the first connected pass logs in.
        /// </summary>
        private TokenActions _tokenAction = TokenActions.Login;
        private readonly ITokenProvider _tokenProvider;
        private readonly IUntrustedClaimsTokenConsumer _untrustedTokenConsumer;
        private readonly IControlChannelFactory _controlChannelFactory;
        private readonly Timeout _controlChannelReconnectTimeout;
        private readonly string _siteName;
        private readonly string _gatewayDebugString;
        private enum TokenActions { Nothing, Login, Update }

        /// <summary>
        /// Serializes DisposeControlChannel so two callers cannot both unhook and dispose the same
        /// client.
        /// </summary>
        private readonly object _controlChannelDisposeLock = new object();

        public LogicStatus Status { get; set; }
        public string GatewayName { get; }

        /// <summary>
        /// Subscribes to the three token events right away, so token changes are tracked before the
        /// first Process call; CleanUp removes the same handlers.
        /// </summary>
        public GatewayLogic(string siteName, string gatewayName, IControlChannelFactory controlChannelFactory, ITokenProvider tokenProvider, IUntrustedClaimsTokenConsumer untrustedTokenConsumer, ClientAppSource clientAppSource, Timeout increasingTimeout)
        {
            _siteName = siteName;
            GatewayName = gatewayName;
            _clientAppSource = clientAppSource;

            _tokenProvider = tokenProvider;
            // Host of the channel URL, used only in log lines; null when the factory has no URL.
            _gatewayDebugString = controlChannelFactory.ControlChannelUrl?.Host;

            _controlChannelFactory = controlChannelFactory;

            _controlChannelReconnectTimeout = increasingTimeout;
            // The timeout starts Inactive; later its behavior is set by Process, by
            // ChangeTimeoutBehavior or by the exception handlers.
            _controlChannelReconnectTimeout.TimeoutBehavior = Timeout.Behavior.Inactive;

            _tokenProvider.OnClaimsTokenUpdated += HandleClaimsTokenUpdated;
            _tokenProvider.OnEntitlementTokensUpdated += HandleEntitlementTokensUpdated;

            _untrustedTokenConsumer = untrustedTokenConsumer;
            _untrustedTokenConsumer.OnUntrustedClaimsTokenUpdated += HandleUntrustedClaimsTokenUpdated;
        }

        public void AddTimeoutBuffer(int timeout)
        {
            _controlChannelReconnectTimeout.AddTimeoutBuffer(timeout);
        }

        public void ChangeTimeoutBehavior(Timeout.Behavior behavior)
        {
            _controlChannelReconnectTimeout.TimeoutBehavior = behavior;
        }

        /// <summary>
        /// Only queues a new login on the existing channel; the connection is kept, and the login
        /// is sent on a later pass that gets past the timeout check.
        /// </summary>
        public void ForceReconnect()
        {
            _tokenAction = TokenActions.Login;
        }

        /// <summary>
        /// Drops any update request in flight, so its result is never read and a fresh request with
        /// the newer tokens is built; a pending Login is kept, and ProcessApis moves to Update
        /// after it because the flag is set.
        /// </summary>
        private void NewTokenArrived()
        {
            _hasIncomingTokenDuringRequest = true;
            _updateTokensRequestHandler = null;

            if (_tokenAction != TokenActions.Login) _tokenAction = TokenActions.Update;
        }

        private void HandleClaimsTokenUpdated(ClaimsToken claimsToken)
        {
            // Ignore possible race conditions on Android if token discarded while being updated.
            if (claimsToken == null) return;

            Log.Info($"New claims token [{claimsToken.Info.TokenId}] supplied for gateway '{_gatewayDebugString}'. Will send it.");
            NewTokenArrived();
            // Clears the hold set by the refresh and new-token exception handlers, so the next
            // pass can log in with this token.
            _waitingClaimsTokenUpdate = false;
        }

        private void HandleEntitlementTokensUpdated(AuthorizationData authorizationData)
        {
            // Entitlement updates are ignored while the provider still marks entitlement tokens
            // Expired, or when the data is null.
            if (_tokenProvider.EntitlementTokensValidity == TokenValidity.Expired || authorizationData == null) return;

            Log.Info($"New entitlement token supplied for gateway '{_gatewayDebugString}'. Will send it.");
            NewTokenArrived();
        }

        private void HandleUntrustedClaimsTokenUpdated(UntrustedClaimsToken untrustedClaimsToken)
        {
            if (untrustedClaimsToken == null) return;

            Log.Info($"New device claims supplied for gateway '{_gatewayDebugString}'. Will send it.");
            NewTokenArrived();
        }

        public void Dispose()
        {
            CleanUp();
        }

        /// <summary>
        /// Unhooks the token handlers so the providers stop calling into this instance, and resets
        /// the token state along with the channel.
        /// </summary>
        private void CleanUp()
        {
            DisposeControlChannel();
            _tokenProvider.OnClaimsTokenUpdated -= HandleClaimsTokenUpdated;
            _tokenProvider.OnEntitlementTokensUpdated -= HandleEntitlementTokensUpdated;
            _untrustedTokenConsumer.OnUntrustedClaimsTokenUpdated -= HandleUntrustedClaimsTokenUpdated;

            _waitingClaimsTokenUpdate = false;
            _tokenAction = TokenActions.Nothing;
        }

        private void DisposeControlChannel()
        {
            lock (_controlChannelDisposeLock)
            {
                if (_controlChannelClient == null) return;

                Log.Debug("Disposing control channel client");

                _controlChannelClient.OnAppUpdate -= HandleAppUpdate;
                // The factory is cleaned up together with each client it created.
                _controlChannelFactory.CleanUp();
                _controlChannelClient.Dispose();

                // Setting the client to null under the lock makes later calls return at the null
                // check.
                _controlChannelClient = null;
            }
        }

        /// <summary>
        /// Example: a pass whose login is still pending returns Continue, so the timeout is made
        /// Inactive and Status is left as it was. A Failed result or a caught exception leaves the
        /// timeout armed with Normal behavior and sets Status to Working, so the next attempt waits
        /// for the timeout.
        /// </summary>
        public void Process(Time currentTime)
        {
            if (!_controlChannelReconnectTimeout.HasTimedOut(currentTime)) return;

            try
            {
                // Arms the retry timeout before doing any work, so an exception still leaves a
                // wait in place before the next attempt.
                _controlChannelReconnectTimeout.ActivateTimeout(currentTime, Timeout.Behavior.Normal);
                var res = ProcessInternal();
                // Success and Continue both stop the retry timer; only Success marks the logic
                // Idle.
                if (res != ProcessResult.Failed)
                {
                    _controlChannelReconnectTimeout.TimeoutBehavior = Timeout.Behavior.Inactive;
                    if (res == ProcessResult.Success)
                    {
                        Status = LogicStatus.Idle;
                    }
                    return;
                }
            }
            catch (ClaimsTokenNeedsRefreshException e)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' could not process the claims token. Will refresh the token. Reason: {e.Message}");
                // NeedsRefresh does not stop ProcessInternal, since only Expired does, while the
                // waiting flag holds back login until HandleClaimsTokenUpdated delivers the
                // refreshed token.
                _tokenProvider.ClaimsTokenValidity = TokenValidity.NeedsRefresh;
                _tokenAction = TokenActions.Login;
                _waitingClaimsTokenUpdate = true;
            }
            catch (NewClaimsTokenRequiredException e)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' rejected the claims token. Will get a new claims token from controller. Reason: {e.Message}");
                // With both validities Expired, ProcessInternal returns Failed on every pass until
                // the provider reports valid tokens again.
                _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
                _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
                _tokenAction = TokenActions.Login;
                _waitingClaimsTokenUpdate = true;
            }
            catch (NewEntitlementTokenRequiredException e)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' rejected the entitlement token. Will get new entitlement tokens from controller. Reason: {e.Message}");
                // Only the entitlement tokens are marked; the token action is left as it is.
                _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
            }
            catch (Client.Logic.Exceptions.ApiVersionIncompatibleException e)
            {
                Log.Error($"Incompatible API version [{e.Message}] with gateway '{_gatewayDebugString}'.");
                // Lengthens the wait before the next attempt after a version mismatch.
                _controlChannelReconnectTimeout.AddTimeoutBuffer(TimeoutOnApiIncompatible);
            }
            catch (SessionNotFoundException)
            {
                Log.Warn($"Gateway '{_gatewayDebugString}' does not recognize us.");
                // Stops the retry timer and queues a fresh login without waiting for a new claims
                // token.
                _controlChannelReconnectTimeout.TimeoutBehavior = Timeout.Behavior.Inactive;
                _tokenAction = TokenActions.Login;
                _waitingClaimsTokenUpdate = false;
            }
            catch (IOException e)
            {
                Log.Warn($"Connection/request to gateway '{_gatewayDebugString}' failed. {e.Message}");
            }
            catch (Exception e) when (e is UntrustedClaimsTokenInvalidException || e is OperationFailedException)
            {
                Log.Error($"Connection to gateway '{_gatewayDebugString}' failed due to '{e.Message}'");
            }

            // Reached after a Failed result or after any caught exception.
            Status = LogicStatus.Working;
        }

        private ProcessResult ProcessInternal()
        {
            // Either token set being Expired ends the pass before any channel is touched.
            if (_tokenProvider.ClaimsTokenValidity == TokenValidity.Expired || _tokenProvider.EntitlementTokensValidity == TokenValidity.Expired)
            {
                return ProcessResult.Failed; // Can't connect without tokens
            }

            if (_controlChannelClient != null && _controlChannelClient.Connection == Client.Logic.Components.ControlChannel.Interfaces.Connection.Disconnected)
            {
                Log.Warn($"Gateway connection to '{_gatewayDebugString}' is lost. Will reconnect.");
                // The lost client is disposed so that the block below builds a replacement in the
                // same pass.
                DisposeControlChannel();
            }

            if (_controlChannelClient == null)
            {
                Log.Info($"Creating a new gateway connection to '{_gatewayDebugString}'.");

                try
                {
                    _controlChannelClient = _controlChannelFactory.CreateControlChannelClient(this);
                    _controlChannelClient.OnAppUpdate += HandleAppUpdate;
                    // A fresh channel has no session, so handlers left over from the old channel
                    // are dropped and a full login is queued.
                    _loginRequestHandler = null;
                    _updateTokensRequestHandler = null;
                    _tokenAction = TokenActions.Login;
                }
                catch (IOException e)
                {
                    Log.Error($"Connection problem with gateway '{_gatewayDebugString}'. Reason: {e.Message}");
                    // Failed keeps the retry timeout armed in Process.
                    return ProcessResult.Failed;
                }
            }

            return ProcessApis(_controlChannelClient);
        }

        /// <summary>
        /// If parsing fails, the previous app list in the client app source stays unchanged.
        /// </summary>
        private void HandleAppUpdate(AppsContract apps)
        {
            try
            {
                _clientAppSource.ClientApps = ClientAppParser.Parse(apps);
            }
            catch (InvalidDataException e)
            {
                Log.Warn($"App data could not be parsed '{e.Message}'");
            }
        }

        /// <summary>
        /// Only the Connected state counts; in any other channel state ProcessApis skips both the
        /// login and the update step.
        /// </summary>
        private bool ControlChannelConnected() => _controlChannelClient != null && _controlChannelClient.Connection == Client.Logic.Components.ControlChannel.Interfaces.Connection.Connected;

        /// <summary>
        /// Runs the login step first, then the token update step, and can run both in one pass.
        /// Example: login succeeds while a new claims token has arrived;
        /// _hasIncomingTokenDuringRequest is true, so the action becomes Update and the update
        /// request is created in this same call instead of returning.
        /// </summary>
        private ProcessResult ProcessApis(IControlChannelClient controlChannelClient)
        {
            if (ControlChannelConnected() && _tokenAction == TokenActions.Login && !_waitingClaimsTokenUpdate)
            {
                var loginStatus = HandleLoginRequest(controlChannelClient);
                if (loginStatus != ProcessResult.Aborted)
                {
                    if (loginStatus == ProcessResult.Failed)
                    {
                        Log.Info($"Gateway '{_gatewayDebugString}' has rejected the login request.");
                    }

                    // Continue (request still pending) and Failed are handed straight back to
                    // Process.
                    if (loginStatus != ProcessResult.Success)
                    {
                        return loginStatus;
                    }

                    Log.Info($"Successfully logged into gateway '{_gatewayDebugString}'.");
                }

                // Login does not automatically update the tokens at the GW.
                // Check if any tokens updated by the user re-login while login in progress.
                if (!_hasIncomingTokenDuringRequest)
                {
                    // With Nothing, later passes send no request until a token event, a new
                    // channel or ForceReconnect changes the action.
                    _tokenAction = TokenActions.Nothing;
                    return loginStatus;
                }

                _tokenAction = TokenActions.Update;
            }

            if (ControlChannelConnected() && _tokenAction == TokenActions.Update)
            {
                var tokenUpdateStatus = HandleUpdateTokensRequest(controlChannelClient);
                if (tokenUpdateStatus != ProcessResult.Aborted)
                {
                    if (tokenUpdateStatus == ProcessResult.Failed)
                    {
                        Log.Info($"Gateway '{_gatewayDebugString}' has rejected the update-tokens request.");
                    }
                    if (tokenUpdateStatus != ProcessResult.Success)
                    {
                        return tokenUpdateStatus;
                    }

                    Log.Info($"Successfully updated tokens on gateway '{_gatewayDebugString}'.");

                    // If a token arrived while this update was out, Continue is returned with the
                    // action still Update, so the next pass sends the newer tokens.
                    if (_hasIncomingTokenDuringRequest)
                    {
                        return ProcessResult.Continue;
                    }
                }

                // Reached on success with no new token, or on Aborted when there were no tokens to
                // send.
                _tokenAction = TokenActions.Nothing;
            }

            return ProcessResult.Success;
        }

        /// <summary>
        /// Creates the login request on the first call and polls it on later passes; Continue means
        /// the result has not been collected yet.
        /// </summary>
        private ProcessResult HandleLoginRequest(IControlChannelClient controlChannelClient)
        {
            if (_loginRequestHandler == null && !CreateLoginRequest(controlChannelClient, out _loginRequestHandler))
            {
                return ProcessResult.Success;
            }

            if (!_loginRequestHandler.ResultCollected())
            {
                return ProcessResult.Continue;
            }

            var res = _loginRequestHandler;
            // The handler is cleared before GetResult is read, so whether the result is a
            // rejection or reading it throws, the next login attempt builds a new request.
            _loginRequestHandler = null;
            if (!res.GetResult())
            {
                return ProcessResult.Failed;
            }

            return ProcessResult.Success;
        }

        /// <summary>
        /// Returns false without sending when there is no claims token; the untrusted claims and
        /// the entitlement token may be null and are passed as they are.
        /// </summary>
        private bool CreateLoginRequest(IControlChannelClient controlChannelClient, out IControlChannelRequestHandler<bool> requestHandler)
        {
            requestHandler = null;

            // Cleared before the tokens are read, so any token that arrives later is caught by
            // NewTokenArrived.
            _hasIncomingTokenDuringRequest = false;
            var claimsToken = _tokenProvider.ClaimsToken;
            var untrustedClaimsToken = _untrustedTokenConsumer.UntrustedClaimsToken;
            var entitlementToken = _tokenProvider.GetEntitlementToken(_siteName);
            if (claimsToken == null)
            {
                _loginRequestHandler = null;
                return false;
            }

            Log.Info($"Logging in to gateway '{_gatewayDebugString}'.");
            requestHandler = controlChannelClient.BeginLogin(claimsToken, untrustedClaimsToken, entitlementToken);
            return true;
        }

        /// <summary>
        /// Uses the same create-then-poll pattern as HandleLoginRequest, but returns Aborted when
        /// there is nothing to send.
        /// </summary>
        private ProcessResult HandleUpdateTokensRequest(IControlChannelClient controlChannelClient)
        {
            if (_updateTokensRequestHandler == null && !CreateTokenUpdateRequest(controlChannelClient, out _updateTokensRequestHandler))
            {
                return ProcessResult.Aborted;
            }

            if (!_updateTokensRequestHandler.ResultCollected())
            {
                return ProcessResult.Continue;
            }

            var res = _updateTokensRequestHandler;
            _updateTokensRequestHandler = null;

            if (!res.GetResult())
            {
                return ProcessResult.Failed;
            }

            return ProcessResult.Success;
        }

        private bool CreateTokenUpdateRequest(IControlChannelClient controlChannelClient, out IControlChannelRequestHandler<bool> requestHandler)
        {
            requestHandler = null;

            _hasIncomingTokenDuringRequest = false;
            var claimsToken = _tokenProvider.ClaimsToken;
            var untrustedClaimsToken = _untrustedTokenConsumer.UntrustedClaimsToken;
            var entitlementToken = _tokenProvider.GetEntitlementToken(_siteName);
            // An update is sent when at least one of the three tokens exists; the missing ones are
            // sent as null.
            if (claimsToken == null && untrustedClaimsToken == null && entitlementToken == null)
            {
                _updateTokensRequestHandler = null;
                return false;
            }

            Log.Info($"Updating tokens at gateway '{_gatewayDebugString}'.");
            requestHandler = controlChannelClient.BeginUpdateTokens(claimsToken, untrustedClaimsToken, entitlementToken);
            return true;
        }
    }
}
