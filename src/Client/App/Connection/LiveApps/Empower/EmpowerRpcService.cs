/*
 * Takes JSON-RPC calls for settings, login, logout and replies to prompts, and hands each one to
 * the injected EmpowerIncomingContractLogic. Each value-returning method logs the call, packs its
 * arguments into a contract object, wraps that contract in a matching logic object, and returns
 * whatever ContractResponse yields as the call's result. logout and quit skip contracts and call
 * Logout directly, and on_error only writes a log entry. The service keeps no state of its own
 * beyond that single contract logic instance.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    /// <summary>
    /// The set, verifyCertificate, login, cancel, logout and quit methods carry
    /// AllowOnlyOnMainConnection, while verifyUserApproval, every respond method, the user-action
    /// and app calls and on_error do not.
    /// </summary>
    public class EmpowerRpcService : IJsonRpcService
    {
        /// <summary>
        /// Every contract, and both logout paths, go through this one instance.
        /// </summary>
        private readonly EmpowerIncomingContractLogic _incomingContractLogic;

        public EmpowerRpcService(EmpowerIncomingContractLogic incomingContractLogic)
        {
            _incomingContractLogic = incomingContractLogic;
        }

        [AllowOnlyOnMainConnection]
        public object setDisplayName(string name)
        {
            Log.Debug($"setDisplayName with '{name}'");
            // The pattern used throughout: the contract holds the raw RPC arguments, the logic
            // object built around it decides what to do with them, and ContractResponse's return
            // value goes back unchanged as the RPC result.
            return _incomingContractLogic.ContractResponse<SetDisplayNameContract>(new SetDisplayNameContractLogic(new SetDisplayNameContract{Name = name}));
        }

        [AllowOnlyOnMainConnection]
        public object setAutoStart(bool autoStart)
        {
            Log.Debug($"SetAutoStart to '{autoStart}'");
            return _incomingContractLogic.ContractResponse<SetAutoStartContract>(new SetAutoStartContractLogic(new SetAutoStartContract{AutoStart = autoStart}));
        }

        public object verifyUserApproval()
        {
            Log.Debug($"VerifyUserApproval");
            // verifyUserApproval takes no arguments, so its contract is sent with no fields set.
            return _incomingContractLogic.ContractResponse<VerifyUserApprovalContract>(new VerifyUserApprovalContractLogic(new VerifyUserApprovalContract()));
        }

        [AllowOnlyOnMainConnection]
        public object setProvidedUrl(string url)
        {
            Log.Debug($"SetProvidedUrl with '{url}'");
            return _incomingContractLogic.ContractResponse<SetMimeUrlContract>(new SetMimeUrlContractLogic(new SetMimeUrlContract{Url = url}));
        }

        [AllowOnlyOnMainConnection]
        public object setUrl(string url)
        {
            Log.Debug($"SetUrl with '{url}'");
            return _incomingContractLogic.ContractResponse<SetUrlContract>(new SetUrlContractLogic(new SetUrlContract{Url = url}));
        }

        [AllowOnlyOnMainConnection]
        public object setMimeUrl(string url, string displayName)
        {
            Log.Debug($"SetMimeUrl with '{url}'");
            // displayName goes into the contract but not into the log line; only the URL is
            // logged.
            return _incomingContractLogic.ContractResponse<SetMimeUrlContract>(new SetMimeUrlContractLogic(new SetMimeUrlContract{Url = url, DisplayName = displayName}));
        }

        [AllowOnlyOnMainConnection]
        public object verifyCertificate()
        {
            Log.Debug($"VerifyCertificate");
            // Sends an empty contract like verifyUserApproval, but unlike it carries
            // AllowOnlyOnMainConnection.
            return _incomingContractLogic.ContractResponse<VerifyCertificateContract>(new VerifyCertificateContractLogic(new VerifyCertificateContract()));
        }

        [AllowOnlyOnMainConnection]
        public object setIdentityProvider(string name)
        {
            Log.Debug($"SetIdentityProvider with '{name}'");
            return _incomingContractLogic.ContractResponse<SetIdentityProviderContract>(new SetIdentityProviderContractLogic(new SetIdentityProviderContract{Name = name}));
        }

        [AllowOnlyOnMainConnection]
        public object setLocale(string locale)
        {
            Log.Debug($"setLocale to '{locale}'");
            return _incomingContractLogic.ContractResponse<SetLocaleContract>(new SetLocaleContractLogic(new SetLocaleContract{Locale = locale}));
        }

        [AllowOnlyOnMainConnection]
        public object loginCredentials(string username, string password, bool rememberMe)
        {
            // Only the username is logged; password and rememberMe reach the contract and nothing
            // else in this method.
            Log.Debug($"LoginCredentials with username '{username}'");
            return _incomingContractLogic.ContractResponse<LoginCredentialsContract>(new LoginCredentialsContractLogic(new LoginCredentialsContract{Username = username, Password = password, RememberMe = rememberMe}));
        }

        [AllowOnlyOnMainConnection]
        public object loginSaml()
        {
            Log.Debug($"LoginSaml");
            return _incomingContractLogic.ContractResponse<LoginSamlContract>(new LoginSamlContractLogic(new LoginSamlContract()));
        }

        [AllowOnlyOnMainConnection]
        public object loginCertificate(string thumbprint)
        {
            // The thumbprint is kept out of the log line, as the PIN is in loginMfaCode.
            Log.Debug($"LoginCertificate");
            return _incomingContractLogic.ContractResponse<LoginCertificateContract>(new LoginCertificateContractLogic(new LoginCertificateContract {Thumbprint = thumbprint}));
        }

        [AllowOnlyOnMainConnection]
        public object loginMfaCode(string pin)
        {
            Log.Debug($"LoginMfaCode");
            return _incomingContractLogic.ContractResponse<LoginMfaCodeContract>(new LoginMfaCodeContractLogic(new LoginMfaCodeContract{Pin = pin}));
        }

        [AllowOnlyOnMainConnection]
        public object loginMfaFido2()
        {
            Log.Debug($"LoginMfaFido2");
            // The FIDO2, push and cancel calls take no arguments, so they share EmptyContract and
            // differ only in the logic class they build.
            return _incomingContractLogic.ContractResponse<EmptyContract>(new LoginMfaFido2ContractLogic(new EmptyContract()));
        }

        [AllowOnlyOnMainConnection]
        public object loginMfaPush()
        {
            Log.Debug($"LoginMfaPush");
            return _incomingContractLogic.ContractResponse<EmptyContract>(new LoginMfaPushContractLogic(new EmptyContract()));
        }

        [AllowOnlyOnMainConnection]
        public object cancelLogin()
        {
            Log.Debug($"CancelLogin");
            return _incomingContractLogic.ContractResponse<EmptyContract>(new CancelLoginContractLogic(new EmptyContract()));
        }

        [AllowOnlyOnMainConnection]
        public void logout()
        {
            Log.Debug($"Logout");
            // Same path as quit, but with the default quit flag; quit passes quit: true.
            _incomingContractLogic.Logout();
        }

        [AllowOnlyOnMainConnection]
        public void quit()
        {
            // Logged at Info rather than Debug; besides on_error, this is the only call here not
            // logged at Debug.
            Log.Info($"Quit request received from UI.");
            _incomingContractLogic.Logout(quit: true);
        }

        public object respondMotd(string id)
        {
            Log.Debug($"respondMotd with id: {id}");
            // Several respond methods share RespondGenericContract carrying only the id, so the
            // logic class alone decides how each one is handled.
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(new RespondMotdContractLogic(new RespondGenericContract{Id = id}));
        }

        public object activateUserAction(string id)
        {
            Log.Debug($"activateUserAction with id: {id}");
            return _incomingContractLogic.ContractResponse<UserActionContract>(new ActivateActionContractLogic(new UserActionContract{Id = id}));
        }

        public object deactivateUserAction(string id)
        {
            Log.Debug($"deactivateUserAction with id: {id}");
            // Uses the same UserActionContract as activateUserAction; only the logic class
            // differs.
            return _incomingContractLogic.ContractResponse<UserActionContract>(new DeactivateActionContractLogic(new UserActionContract{Id = id}));
        }

        public object respondMessage(string id)
        {
            Log.Debug($"RespondMessage with id: {id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(new RespondMessageContractLogic(new RespondGenericContract{Id = id}));
        }

        public object respondReason(string id, string reason)
        {
            Log.Debug($"RespondReason with id:{id} and reason: {reason}");
            // The reason text is written to the log in full alongside the id.
            return _incomingContractLogic.ContractResponse<RespondReasonContract>(new RespondReasonContractLogic(new RespondReasonContract{Id = id, Reason = reason}));
        }

        public object respondRenewCredentials(string id, string password)
        {
            // Only the id is logged; the new password is kept to the contract.
            Log.Debug($"RespondRenewCredentials with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondCredentialsContract>(new RespondRenewCredentialsContractLogic(new RespondCredentialsContract{Id = id, Password = password}));
        }

        public object respondRenewCertificate(string id)
        {
            Log.Debug($"RespondRenewCertificate with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(new RespondRenewCertificateContractLogic(new RespondGenericContract{Id = id}));
        }

        public object respondRenewSaml(string id)
        {
            Log.Debug($"RespondRenewSaml with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(new RespondRenewSamlContractLogic(new RespondGenericContract{Id = id}));
        }

        public object respondMfaCode(string id, string pin)
        {
            Log.Debug($"RespondMfaCode with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondMfaContract>(new RespondMfaContractLogic(new RespondMfaContract{Id = id, Pin = pin}));
        }

        public object respondMfaFido2(string id)
        {
            Log.Debug($"RespondMfaFido2 with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(new RespondMfaFido2ContractLogic(new RespondGenericContract{Id = id}));
        }

        public object respondMfaPush(string id)
        {
            Log.Debug($"RespondMfaPush with id:{id}");
            // Built on UserActionContract rather than RespondGenericContract, though it likewise
            // carries only the id.
            return _incomingContractLogic.ContractResponse<UserActionContract>(new RespondMfaPushContractLogic(new UserActionContract{Id = id}));
        }

        public object respondEnterPassword(string id, string password)
        {
            Log.Debug($"respondEnterPassword with id:{id}");
            // As in respondRenewCredentials, the password is left out of the log and goes only
            // into the contract.
            return _incomingContractLogic.ContractResponse<RespondCredentialsContract>(new RespondEnterPasswordContractLogic(new RespondCredentialsContract{Id = id, Password = password}));
        }

        public object respondEnterPasswordCertificate(string id)
        {
            Log.Debug($"respondEnterPasswordCertificate with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(new RespondEnterPasswordCertificateContractLogic(new RespondGenericContract{Id = id}));
        }

        public object respondEnterPasswordSaml(string id)
        {
            Log.Debug($"respondEnterPasswordSaml with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(new RespondEnterPasswordSamlContractLogic(new RespondGenericContract{Id = id}));
        }

        public object respondClientUpdate(string id)
        {
            Log.Debug($"respondClientUpdate with id:{id}");
            return _incomingContractLogic.ContractResponse<RespondGenericContract>(new RespondClientUpdateContractLogic(new RespondGenericContract{Id = id}));
        }

        public object appTriggered(string id)
        {
            Log.Debug($"appTriggered with id:{id}");
            return _incomingContractLogic.ContractResponse<AppTriggeredContract>(new AppTriggeredContractLogic(new AppTriggeredContract{Id = id}));
        }

        public object appCanceled(string id)
        {
            Log.Debug($"appCanceled with id: {id}");
            return _incomingContractLogic.ContractResponse<AppCanceledContract>(new AppCanceledContractLogic(new AppCanceledContract()));
        }

        public void on_error(long code, string message)
        {
            // Errors from the other side are only logged; nothing reaches the contract logic and
            // nothing is returned.
            Log.Error($"Error received with code '{code}' and message '{message}'");
        }
    }
}
