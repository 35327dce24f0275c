using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// One step of the sign-in wizard, driven from the logic thread: Start once, then Process on
    /// every pass until it returns the step's result. Answers from the interfaces are only noted
    /// when they arrive and handled on the next Process, never on the interface's thread.
    /// </summary>
    public interface ILoginHandler
    {
        /// <summary>
        /// Checks the step's prerequisites, fills the step and asks for input, or goes on without
        /// asking where the step allows it. An errorMessage is shown with the step and rules out
        /// going on without asking; a logoutMessage is shown only when the step asks. True when
        /// the step asks for input.
        /// </summary>
        bool Start(bool allowAutoLogin, ErrorMessage errorMessage, ErrorMessage logoutMessage);

        /// <summary>
        /// Handles an answer or cancel that arrived since the last call; returns the result once
        /// the step is finished, null before.
        /// </summary>
        LoginHandlerResult Process();

        /// <summary>
        /// Withdraws the step's request, e.g. when the wizard ends early.
        /// </summary>
        void Stop();
    }
}
