using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// Asks the user for the reason a remedy wants. Nothing takes the reason further, so an answer
    /// only ends the prompt. The legacy interface has no form for it; the Empower interface
    /// answers it through Answer.
    /// </summary>
    public class ReasonAction : ProviderAction
    {
        public ReasonAction(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public void Answer()
        {
            RaiseUserInput();
        }
    }
}
