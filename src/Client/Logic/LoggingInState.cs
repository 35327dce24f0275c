using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Runs the sign-in steps on each pass. Only the signed-in state may follow; a logout asked
    /// for while signing in is refused, as nothing of a session exists yet to disconnect.
    /// </summary>
    internal class LoggingInState : IInternalState
    {
        private readonly BusinessLogic _logic;

        public LoggingInState(BusinessLogic logic)
        {
            _logic = logic;
        }

        public ConnectionStatus ConnectionStatus => ConnectionStatus.NotConnected;

        public bool DoTransition(IInternalState newState)
        {
            if (!(newState is LoggedInState))
            {
                return false;
            }

            _logic.DiscardState(this);
            _logic.PrepareState(newState);
            return true;
        }

        public void Process(Time currentTime)
        {
            _logic.ProcessLoggingIn(currentTime);
        }

        public override string ToString()
        {
            return "LoggingIn";
        }
    }
}
