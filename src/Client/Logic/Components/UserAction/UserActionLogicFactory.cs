using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Builds each signed-in session's user-action logic; its actions go to the one action
    /// center and remedy answers to the one controller. Of the login data only the identity
    /// provider signed in with is needed.
    /// </summary>
    public class UserActionLogicFactory
    {
        private readonly IActionCenterProvider _actionCenter;
        private readonly IRemedyActionHandler _remedyActionHandler;

        public UserActionLogicFactory(IActionCenterProvider actionCenter, IRemedyActionHandler remedyActionHandler)
        {
            _actionCenter = actionCenter;
            _remedyActionHandler = remedyActionHandler;
        }

        public UserActionLifeCycleLogic Create(LoginData loginData)
        {
            return new UserActionLifeCycleLogic(_actionCenter, _remedyActionHandler, loginData.IdentityProvider);
        }
    }
}
