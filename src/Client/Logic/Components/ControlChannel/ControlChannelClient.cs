/*
 * Wraps an RPC connection to a control channel. Login and token-update calls go out as RPC
 * requests, and their results come back through request handlers. Notifications from the remedy
 * service are re-raised as this class's own events. Each request stamps the client version onto
 * its contract, sends it, and, once the task settles, turns any RPC error code into a typed
 * exception for the handler. Connection starts as Connected and moves to Disconnected once,
 * through a disconnect reported by the RPC layer or through Dispose, and only that first move
 * raises OnControlChannelClosed.
 */
using System;
using System.Threading.Tasks;
using Shared.Base.Exceptions;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Tokens;
using Shared.Client.Tokens.Contracts;
using Shared.Communication.Rpc;
using Shared.Communication.Rpc.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelClient : IControlChannelClient, IControlChannelEvents
    {
        /// <summary>
        /// Set to Connected in the constructor and otherwise only to Disconnected, so
        /// HandleDisconnect can use it to report the close at most once.
        /// </summary>
        public Connection Connection { get; private set; }

        private readonly IRpcCommunication _rpc;
        /// <summary>
        /// Copied into the Version field of every outgoing contract by RequestWithTask.
        /// </summary>
        private readonly int _clientVersion;

        // Control Channel plugins events
        public event DisplayMessageDelegate OnDisplayMessage;
        public event OtpAuthenticationDelegate OnOtpAuth;
        public event RenewPasswordDelegate OnEnterPassword;
        public event ReasonDelegate OnReason;

        // Control Channel requests events
        public event TokenRenewalDelegate OnTokenRenewal;
        public event TokenRevocationDelegate OnTokenRevocation;
        public event SessionRemovedDelegate OnSessionRemoved;
        public event AppUpdateDelegate OnAppUpdate;
        public event ControlChannelClosedDelegate OnControlChannelClosed;

        public ControlChannelClient(
            IRpcCommunication rpc,
            IControlChannelRemedyEvents controlChannelRemedyClientRpcService,
            int clientVersion
        )
        {
            // The channel counts as open from construction; no separate connect step follows.
            Connection = Connection.Connected;
            _clientVersion = clientVersion;

            _rpc = rpc;
            // This subscription lets a disconnect reported by the RPC layer mark the channel
            // closed; Dispose removes it again before disposing the RPC layer.
            _rpc.OnDisconnected += HandleDisconnect;

            // Listen for plugin events from gateway
            controlChannelRemedyClientRpcService.OnDisplayMessage += NotifyOnDisplayMessage;
            // Each subscription only forwards to the matching public event, so subscribers here
            // receive the remedy service's payloads unchanged.
            controlChannelRemedyClientRpcService.OnReason += NotifyOnReason;
            controlChannelRemedyClientRpcService.OnEnterPassword += NotifyOnEnterPassword;
            controlChannelRemedyClientRpcService.OnOtpAuth += NotifyOnOtpAuth;

            // Listen for other events from gateway
            controlChannelRemedyClientRpcService.OnTokenRenewal += NotifyOnTokenRenewal;
            controlChannelRemedyClientRpcService.OnTokenRevocation += NotifyOnRevocation;
            controlChannelRemedyClientRpcService.OnSessionRemoved += NotifyOnSessionRemoved;
            controlChannelRemedyClientRpcService.OnAppUpdate += NotifyOnAppUpdate;
        }

        /// <summary>
        /// Unsubscribes before disposing the RPC layer so the disconnect it may raise is not
        /// handled twice; HandleDisconnect is then called directly, raising the closed event
        /// unless the RPC layer already reported the disconnect.
        /// </summary>
        public void Dispose()
        {
            _rpc.OnDisconnected -= HandleDisconnect;
            _rpc.Dispose();
            HandleDisconnect();
        }

        /// <summary>
        /// All three tokens are required, because claimsToken.Info, claimsToken.Token and
        /// entitlementToken.Raw are read without null checks. The handler is returned at once, and
        /// its result arrives when the login request settles.
        /// </summary>
        public IControlChannelRequestHandler<bool> BeginLogin(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken)
        {
            Log.Debug($"[Login: begin with '{claimsToken.Info.TokenId}']");

            var handler = new ControlChannelRequestHandler<bool>();
            var authTokenContract = new AuthTokenContract
            {
                ClaimsToken = claimsToken.Token,
                UntrustedClaimsToken = TokenParser.CreateUntrustedClaimsToken(untrustedClaimsToken),
                EntitlementToken = entitlementToken.Raw
            };
            Task<bool> task = RequestWithTask<bool>("login", authTokenContract);
            // The continuation runs whether the task succeeded, faulted or was cancelled, so the
            // handler receives exactly one result. If RequestWithTask throws synchronously, the
            // converted exception leaves this method and no handler is returned.
            task.ContinueWith(resultTask => ContinueTaskResult(task, handler.CreateRequest()));

            return handler;
        }

        /// <summary>
        /// Unlike BeginLogin, any of the tokens may be null and is then sent as a null field of the
        /// contract.
        /// </summary>
        public IControlChannelRequestHandler<bool> BeginUpdateTokens(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken)
        {
            Log.Debug("[UpdateTokens]");

            var handler = new ControlChannelRequestHandler<bool>();
            var authTokenContract = new AuthTokenContract
            {
                ClaimsToken = claimsToken?.Token,
                UntrustedClaimsToken = untrustedClaimsToken == null ? null : TokenParser.CreateUntrustedClaimsToken(untrustedClaimsToken),
                EntitlementToken = entitlementToken?.Raw
            };
            Task<bool> task = RequestWithTask<bool>("update-tokens", authTokenContract);
            task.ContinueWith(resultTask => ContinueTaskResult(task, handler.CreateRequest()));

            return handler;
        }

        /// <summary>
        /// Turns a settled task into one AsyncRequestResult. A fault gives a default value plus a
        /// typed exception, a cancellation gives a default value with no error, and a success
        /// carries task.Result. A cancelled bool request therefore looks like a successful false.
        /// </summary>
        private static void ContinueTaskResult<T>(Task<T> task, Action<AsyncRequestResult<T>> callback)
        {
            if (task.IsFaulted)
            {
                // A task fault is wrapped in an AggregateException, and InnerException is its
                // first underlying exception, which is then mapped if it is an RpcException.
                callback.Invoke(new AsyncRequestResult<T>(default, ConvertFromErrorCode(task.Exception?.InnerException)));
            }
            else if (task.IsCanceled)
            {
                callback.Invoke(new AsyncRequestResult<T>(default, null));
            }
            else
            {
                callback.Invoke(new AsyncRequestResult<T>(task.Result, null));
            }
        }

        /// <summary>
        /// Sets Version on the caller's contract before sending it. The catch only covers
        /// RpcExceptions thrown while the request starts; failures of the returned task are
        /// converted later in ContinueTaskResult.
        /// </summary>
        private System.Threading.Tasks.Task<T> RequestWithTask<T>(string method, AuthTokenContract contract)
        {
            contract.Version = _clientVersion;
            try
            {
                return _rpc.RequestWithObjectTask<T>(method, contract);
            }
            catch (RpcException e)
            {
                throw ConvertFromErrorCode(e);
            }
        }

        /// <summary>
        /// The numbers must match the codes carried in RpcError.Code, because ConvertFromErrorCode
        /// maps codes by a plain numeric cast.
        /// </summary>
        private enum ControlChannelErrorCodes
        {
            NoSession = 0,
            ServerError = 1,
            InvalidMessage = 2,
            ClaimsTokenInvalid = 3,
            EntitlementTokenInvalid = 4,
            ClaimsTokenExpired = 5,
            EntitlementTokenExpired = 6,
            EntitlementTokenRevoked = 7,
            ClaimsTokenRevoked = 8,
            UntrustedClaimsTokenInvalid = 9
        }
        /// <summary>
        /// Exceptions that are not RPC exceptions pass through unchanged. Codes outside the enum,
        /// and InvalidMessage (2), which has no case, reach the default branch. For example, code 6
        /// becomes NewEntitlementTokenRequiredException with the text EntitlementTokenExpired,
        /// while code 42 becomes OperationFailedException.
        /// </summary>
        private static Exception ConvertFromErrorCode(Exception e)
        {
            var rpcEx = e as RpcException;
            if (rpcEx == null)
            {
                return e;
            }

            var code = (ControlChannelErrorCodes)rpcEx.RpcError.Code;
            switch (code)
            {
                case ControlChannelErrorCodes.NoSession:
                    return new SessionNotFoundException();

                case ControlChannelErrorCodes.ClaimsTokenInvalid:
                    // The claims token is invalid, but could be refreshed
                    return new ClaimsTokenNeedsRefreshException(code.ToString(), e);

                case ControlChannelErrorCodes.ClaimsTokenExpired:
                case ControlChannelErrorCodes.ClaimsTokenRevoked:
                    // The claims token is expired or revoked and a new claims token is needed to proceed
                    return new NewClaimsTokenRequiredException(code.ToString(), e);

                case ControlChannelErrorCodes.EntitlementTokenInvalid:
                case ControlChannelErrorCodes.EntitlementTokenExpired:
                case ControlChannelErrorCodes.EntitlementTokenRevoked:
                    // The entitlement token is invalid or expired or revoked and a
                    // new entitlement token is needed to proceed
                    return new NewEntitlementTokenRequiredException(code.ToString(), e);

                case ControlChannelErrorCodes.UntrustedClaimsTokenInvalid:
                    Log.Warn("Gateway did not accept the device claims.");
                    return new UntrustedClaimsTokenInvalidException(code.ToString(), e);

                case ControlChannelErrorCodes.ServerError:
                    return new OperationFailedException($"Internal Server Error on gateway. {e.Message}.", e);

                default:
                    return new OperationFailedException($"Something is not right. {e.Message}.", e);
            }
        }

        /// <summary>
        /// Raises the closed event once per connection: when the RPC layer signals a disconnect
        /// and Dispose follows, the second call does nothing.
        /// </summary>
        private void HandleDisconnect()
        {
            if (Connection == Connection.Disconnected)
            {
                return;
            }

            Log.Debug("Control channel is disconnected.");
            Connection = Connection.Disconnected;
            NotifyOnControlChannelClosed(DisconnectReason.General);
        }

        /// <summary>
        /// Each Notify method passes one payload on unchanged; the null-conditional invoke does
        /// nothing when the event has no subscribers.
        /// </summary>
        private void NotifyOnDisplayMessage(RemedyDisplayMessage remedyDisplayMessage)
        {
            OnDisplayMessage?.Invoke(remedyDisplayMessage);
        }

        private void NotifyOnReason(RemedyReason remedyReason)
        {
            OnReason?.Invoke(remedyReason);
        }

        private void NotifyOnEnterPassword(RemedyEnterPassword enterPassword)
        {
            OnEnterPassword?.Invoke(enterPassword);
        }

        private void NotifyOnOtpAuth(RemedyOtp remedyOtp)
        {
            OnOtpAuth?.Invoke(remedyOtp);
        }

        private void NotifyOnTokenRenewal(TokenRenewal token)
        {
            OnTokenRenewal?.Invoke(token);
        }

        private void NotifyOnRevocation(TokenRevocation token)
        {
            OnTokenRevocation?.Invoke(token);
        }

        private void NotifyOnSessionRemoved(SessionRemoved session)
        {
            OnSessionRemoved?.Invoke(session);
        }

        private void NotifyOnControlChannelClosed(DisconnectReason reason)
        {
            OnControlChannelClosed?.Invoke(reason);
        }

        private void NotifyOnAppUpdate(Contracts.AppsContract apps)
        {
            OnAppUpdate?.Invoke(apps);
        }
    }
}
