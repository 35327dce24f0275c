using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Waiting for an interface's ready event before signing in; nothing runs. Only signing in
    /// may follow, or idle again when the business logic starts.
    /// </summary>
    internal class IdleState : IInternalState
    {
        private readonly BusinessLogic _logic;

        public IdleState(BusinessLogic logic)
        {
            _logic = logic;
        }

        public ConnectionStatus ConnectionStatus => ConnectionStatus.NotConnected;

        public bool DoTransition(IInternalState newState)
        {
            if (!(newState is IdleState || newState is LoggingInState))
            {
                return false;
            }

            _logic.DiscardState(this);
            _logic.PrepareState(newState);
            return true;
        }

        public void Process(Time currentTime)
        {
        }

        public override string ToString()
        {
            return "Idle";
        }
    }
}
