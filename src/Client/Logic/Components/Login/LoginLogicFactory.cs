using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// Builds the sign-in wizard for each sign-in, on the process's one set of step handlers.
    /// </summary>
    public class LoginLogicFactory
    {
        private readonly LoginHandlerFactory _loginHandlerFactory;
        private readonly IActionCenterProvider _actionCenter;

        public LoginLogicFactory(LoginHandlerFactory loginHandlerFactory, IActionCenterProvider actionCenter)
        {
            _loginHandlerFactory = loginHandlerFactory;
            _actionCenter = actionCenter;
        }

        /// <summary>
        /// mimeLoginUrl, when given, is the controller URL the wizard takes once without asking.
        /// </summary>
        public LoginLogic Create(LoginData loginData, bool autoLogin, string mimeLoginUrl)
        {
            return new LoginLogic(_loginHandlerFactory, _actionCenter, loginData, autoLogin, mimeLoginUrl);
        }
    }
}
