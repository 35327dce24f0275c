using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic
{
    /// <summary>
    /// One state of the business logic's loop. A state decides which state may follow it; when it
    /// accepts, it discards itself and prepares the next one on the business logic, in that order.
    /// </summary>
    internal interface IInternalState
    {
        /// <summary>
        /// False when the transition is refused; then nothing was changed.
        /// </summary>
        bool DoTransition(IInternalState newState);

        void Process(Time currentTime);

        ConnectionStatus ConnectionStatus { get; }
    }
}
