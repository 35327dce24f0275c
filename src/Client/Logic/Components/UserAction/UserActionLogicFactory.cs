using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Builds each signed-in session's user-action logic; its actions go to the one action
    /// center. Nothing of the login data is needed.
    /// </summary>
    public class UserActionLogicFactory
    {
        private readonly IActionCenterProvider _actionCenter;

        public UserActionLogicFactory(IActionCenterProvider actionCenter)
        {
            _actionCenter = actionCenter;
        }

        public UserActionLifeCycleLogic Create(LoginData loginData)
        {
            return new UserActionLifeCycleLogic(_actionCenter);
        }
    }
}
