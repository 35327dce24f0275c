/*
 * Holds the outcome of a login step: a login state, an optional error message and an auto-login
 * flag. The properties are only set through the constructors, which chain so that any omitted
 * message becomes null and the flag becomes false.
 */
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Login.Handler
{
    // Ergebnis vom LoginHandler
    public class LoginHandlerResult
    {
        public bool ShouldAutoLogin { get; private set; }
        public LoginState LoginState { get; private set; }
        // Wurde der Loginvorgang im LoginHandler abgebrochen, haben wir eine Message
        public ErrorMessage ErrorMessage { get; private set; }

        /// <summary>
        /// Leaves every property at its type's default value.
        /// </summary>
        public LoginHandlerResult()
        {

        }

        public LoginHandlerResult(LoginState loginState) : this(loginState, null)
        {

        }

        public LoginHandlerResult(LoginState loginState, ErrorMessage errorMessage) : this(loginState, errorMessage, false)
        {

        }

        /// <summary>
        /// All the other constructors except the parameterless one pass through here.
        /// </summary>
        public LoginHandlerResult(LoginState loginState, ErrorMessage errorMessage, bool autoLogin)
        {
            ShouldAutoLogin = autoLogin;
            LoginState = loginState;
            ErrorMessage = errorMessage;
        }
    }
}
