/*
 * Raises OnTrigger once system idle time reaches the controller's inactivity timeout. The caller
 * drives it by calling Process repeatedly. The local Timeout gates how often idle time is checked,
 * and ControllerApi supplies the limit in minutes.
 */
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;

namespace Shared.Client.Logic.Components.Controller
{
    public class ClientIdleLogic : IClientIdleLogic
    {
        public event TriggerDelegate OnTrigger;

        private readonly Timeout _idleTimeout = new Timeout((TimePassed)5d, Timeout.Behavior.Normal);

        private readonly ControllerApi _controllerApi;
        private readonly ISystemInformationProvider _systemInformationProvider;
        /// <summary>
        /// Set once the trigger fires and never cleared in this class, so one instance raises
        /// OnTrigger at most once.
        /// </summary>
        private bool _triggerSent;

        public ClientIdleLogic(ControllerApi controllerApi, ISystemInformationProvider systemInformationProvider)
        {
            _controllerApi = controllerApi;
            _systemInformationProvider = systemInformationProvider;
        }

        public void Process(Time currentTime)
        {
            // A timeout of zero or less disables the check before the idle timeout is even
            // consulted.
            if (_controllerApi.InactivityTimeoutMinutes > 0 && _idleTimeout.HasTimedOut(currentTime))
            {
                // Minutes are converted to the units of SystemIdleTime by multiplying by 60; for
                // example, a 15 minute timeout fires once idle time reaches 900.
                if (_systemInformationProvider.SystemIdleTime >= _controllerApi.InactivityTimeoutMinutes * 60 && !_triggerSent)
                {
                    _triggerSent = true;
                    OnTrigger?.Invoke();
                }
            }
        }
    }
}
