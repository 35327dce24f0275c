using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Signed in: runs the session's sub-logic on each pass. Until all sites are connected it
    /// reports Connecting for the connecting timeout, then how many sites are connected. When the
    /// reported status changes, the business logic is asked to send it. Only disconnecting may
    /// follow.
    /// </summary>
    internal class LoggedInState : IInternalState
    {
        private readonly BusinessLogic _logic;
        private Time _connectingUntil;
        private ConnectionStatus? _reportedStatus;

        public LoggedInState(BusinessLogic logic, TimePassed connectingStatusTimeout)
        {
            _logic = logic;
            ResetTimeout(connectingStatusTimeout);
        }

        public ConnectionStatus ConnectionStatus => GetConnectionStatus(Time.GetTimeInSecondsSinceStart());

        /// <summary>
        /// Reports Connecting again for the given time from now, unless all sites are connected.
        /// </summary>
        public void ResetTimeout(TimePassed connectingStatusTimeout)
        {
            _connectingUntil = Time.GetTimeInSecondsSinceStart() + connectingStatusTimeout;
        }

        public bool DoTransition(IInternalState newState)
        {
            if (!(newState is DisconnectingState))
            {
                return false;
            }

            _logic.DiscardState(this);
            _logic.PrepareState(newState);
            return true;
        }

        public void Process(Time currentTime)
        {
            _logic.ProcessSubLogic(currentTime);

            var status = GetConnectionStatus(currentTime);
            if (status == _reportedStatus)
            {
                return;
            }

            _reportedStatus = status;
            _logic.RefreshConnectionStatus();
        }

        private ConnectionStatus GetConnectionStatus(Time currentTime)
        {
            var sites = _logic.GetConnectedSites();
            if (sites == BusinessLogic.ConnectedSitesStatus.All)
            {
                return ConnectionStatus.Connected;
            }

            if (currentTime < _connectingUntil)
            {
                return ConnectionStatus.Connecting;
            }

            return sites == BusinessLogic.ConnectedSitesStatus.Partially
                ? ConnectionStatus.PartiallyConnected
                : ConnectionStatus.NoneConnected;
        }

        public override string ToString()
        {
            return "LoggedIn";
        }
    }
}
