using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.UserApproval
{
    /// <summary>
    /// Asks for the user's approval when an interface connects, if the start program requires
    /// it, until the user has given it once in this process; a dismissed request is asked again
    /// on the next connect. Nothing is stored.
    /// </summary>
    public class UserApprovalLogic
    {
        private readonly IActionCenterProvider _actionCenter;
        private readonly bool _approvalRequired;
        private readonly object _lock = new object();
        private bool _approved;
        private UserApprovalAction _action;

        public UserApprovalLogic(IActionCenterProvider actionCenter, bool approvalRequired)
        {
            _actionCenter = actionCenter;
            _approvalRequired = approvalRequired;
        }

        public void ShowUserApprovalIfNeeded()
        {
            UserApprovalAction action;
            lock (_lock)
            {
                if (!_approvalRequired || _approved)
                {
                    return;
                }

                if (_action == null)
                {
                    _action = new UserApprovalAction();
                    _action.OnUserInput += Approved;
                    _action.OnCancel += Dismissed;
                }

                action = _action;
            }

            _actionCenter.RequestNewInput(action);
        }

        private void Approved()
        {
            Log.Info("User approval given.");
            lock (_lock)
            {
                _approved = true;
            }

            _actionCenter.RemoveRequest(_action, false);
        }

        private void Dismissed()
        {
            _actionCenter.RemoveRequest(_action, false);
        }
    }
}
