using Shared.Client.DeviceClaims.Interfaces;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Builds each signed-in session's idle sign-out, on the controller's inactivity limit and
    /// the device's idle time.
    /// </summary>
    public class ClientIdleLogicFactory
    {
        private readonly ControllerApi _controllerApi;
        private readonly ISystemInformationProvider _systemInformationProvider;

        public ClientIdleLogicFactory(ControllerApi controllerApi, ISystemInformationProvider systemInformationProvider)
        {
            _controllerApi = controllerApi;
            _systemInformationProvider = systemInformationProvider;
        }

        public IClientIdleLogic Create()
        {
            return new ClientIdleLogic(_controllerApi, _systemInformationProvider);
        }
    }
}
