using System.Linq;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// Base of the sign-in steps: publishes the step's action, notes answers and cancels as they
    /// arrive (an interface may answer inside the publishing call) and hands them to the step on
    /// the next Process. The links an answer carries (back to the controller URL or the provider
    /// list) end the step before the step sees the answer.
    /// </summary>
    public abstract class LoginHandler<TAction> : ILoginHandler where TAction : LoginAction, new()
    {
        private volatile bool _inputReceived;
        private volatile bool _cancelReceived;
        private LoginHandlerResult _result;

        protected LoginHandler(IActionCenterProvider actionCenter) : this(new TAction(), actionCenter)
        {
        }

        protected LoginHandler(TAction action, IActionCenterProvider actionCenter)
        {
            Action = action;
            ActionCenter = actionCenter;
            Action.OnUserInput += NoteInput;
            Action.OnCancel += NoteCancel;
        }

        protected IActionCenterProvider ActionCenter { get; }

        protected TAction Action { get; }

        /// <summary>
        /// The step to go back to when CheckPrerequisites fails.
        /// </summary>
        public virtual LoginState StateToFixPrerequisites => LoginState.ControllerUrl;

        /// <summary>
        /// Throws ErrorMessageException when the step cannot be shown yet.
        /// </summary>
        public virtual void CheckPrerequisites()
        {
        }

        public bool Start(bool allowAutoLogin, ErrorMessage errorMessage, ErrorMessage logoutMessage)
        {
            try
            {
                CheckPrerequisites();
            }
            catch (ErrorMessageException e)
            {
                Log.Warn($"[{GetType().Name}: prerequisites not met: {e.Message}]");
                Finish(new LoginHandlerResult(StateToFixPrerequisites, e.UiError.GlobalError ?? e.UiError.LocalError));
                return false;
            }

            DefaultActionData(Action);
            // The step may already have finished while filling in, e.g. with a provider named
            // by the login profile.
            if (_result != null)
            {
                return false;
            }

            Action.ErrorMessage = errorMessage;
            if (!ErrorMessage.HasError(errorMessage) && CanAutoLogin(allowAutoLogin))
            {
                // Answered on the user's behalf; the step shows as authenticating meanwhile.
                ActionCenter.StatusMessage = AutoLoginText(Action);
                Action.SubmitWithLinks(true, false, false);
                ActionCenter.RequestNewInput(Action);
                return false;
            }

            Action.ErrorMessage = errorMessage ?? logoutMessage;
            RequestNewInput(Action);
            return true;
        }

        public LoginHandlerResult Process()
        {
            if (_result != null)
            {
                return _result;
            }

            if (_cancelReceived)
            {
                _cancelReceived = false;
                _inputReceived = false;
                HandleCancel(Action);
            }
            else if (_inputReceived)
            {
                _inputReceived = false;
                HandleAnswer();
            }

            return _result;
        }

        public void Stop()
        {
            Detach();
            ActionCenter.RemoveRequest(Action, false);
        }

        protected abstract void DefaultActionData(TAction action);

        protected abstract string AutoLoginText(TAction action);

        protected abstract bool CanAutoLogin(bool allowAutoLogin);

        protected abstract void RemoveErrorMessages(TAction action);

        protected abstract void HandleInput(TAction action);

        protected abstract void HandleCancel(TAction action);

        /// <summary>
        /// Shows the step again, e.g. with an error; an interface may answer at once.
        /// </summary>
        protected void RequestNewInput(TAction action)
        {
            action.Authenticating = false;
            ActionCenter.RequestNewInput(action);
        }

        protected void Finish(LoginState loginState)
        {
            Finish(new LoginHandlerResult(loginState));
        }

        protected void Finish(LoginHandlerResult result)
        {
            Log.Debug($"[{GetType().Name}: finished, next '{result.LoginState}']");
            Stop();
            _result = result;
        }

        private void HandleAnswer()
        {
            if (Action.GotoControllerUrl)
            {
                Finish(LoginState.ControllerUrl);
                return;
            }

            if (Action.GotoProvider)
            {
                Finish(LoginState.IdentityProvider);
                return;
            }

            // An answer after an error that asks to go on by itself (the service's retry) starts
            // the step afresh, so its defaults, and the service's configuration, are taken again.
            if (Action.TryAutoLogin && Action.GetErrorMessages().Any(ErrorMessage.HasError))
            {
                RemoveErrorMessages(Action);
                Start(false, null, null);
                return;
            }

            Action.ErrorMessage = null;
            RemoveErrorMessages(Action);
            HandleInput(Action);
        }

        private void NoteInput()
        {
            _inputReceived = true;
        }

        private void NoteCancel()
        {
            _cancelReceived = true;
        }

        private void Detach()
        {
            Action.OnUserInput -= NoteInput;
            Action.OnCancel -= NoteCancel;
        }
    }
}
