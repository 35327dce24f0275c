using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Ends the session in one pass and goes back to signing in, which is the only state that
    /// may follow.
    /// </summary>
    internal class DisconnectingState : IInternalState
    {
        private readonly BusinessLogic _logic;

        public DisconnectingState(BusinessLogic logic)
        {
            _logic = logic;
        }

        public ConnectionStatus ConnectionStatus => ConnectionStatus.Disconnecting;

        public bool DoTransition(IInternalState newState)
        {
            if (!(newState is LoggingInState))
            {
                return false;
            }

            _logic.DiscardState(this);
            _logic.PrepareState(newState);
            return true;
        }

        public void Process(Time currentTime)
        {
            _logic.ProcessDisconnecting();
        }

        public override string ToString()
        {
            return "Disconnecting";
        }
    }
}
