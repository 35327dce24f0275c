/*
 * Client side of the legacy live-app protocol: each method sends one named request through the
 * injected RPC channel. Where a call needs more than one value, the arguments are wrapped in a
 * data contract. Only GetAppStatus uses the reply, and the other methods discard it.
 */
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts.Incoming;
using Shared.Communication.Rpc.Interfaces;

namespace Shared.Client.App.Connection.LiveApps.Legacy
{
    public class ClientLiveSender
    {
        private readonly IRpcCommunication _rpc;

        public ClientLiveSender(IRpcCommunication rpc)
        {
            _rpc = rpc;
        }

        public void SetTaskResult(string id, object data)
        {
            // The id ties the result to the task it answers, and the data goes across as an
            // untyped object.
            var resultContract = new ActionResultLiveContract { Id = id, Result = data };
            _rpc.RequestWithObject<object>("setTaskResult", resultContract);
        }

        public void SetControllerUrl(string controllerUrl)
        {
            _rpc.RequestWithObject<object>("setControllerUrl", controllerUrl);
        }

        public void Login(string username, string password, string providerName)
        {
            // The three values travel as one CredentialContract, whose data member names give the
            // keys username, password and providerName.
            var credentialContract = new CredentialContract { Username = username, Password = password, ProviderName = providerName };
            _rpc.RequestWithObject<object>("login", credentialContract);
        }

        public void Ready()
        {
            _rpc.Request<object>("ready");
        }

        public void Logout()
        {
            _rpc.RequestWithObject<object>("logout");
        }

        public LiveAppStatusContract GetAppStatus()
        {
            return _rpc.RequestWithObject<LiveAppStatusContract>("getAppStatus");
        }

        public bool Exit()
        {
            _rpc.RequestWithObject<object>("exit");
            // True is returned once the request call comes back, and its reply is never looked at.
            return true;
        }
    }
}
