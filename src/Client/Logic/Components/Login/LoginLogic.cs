using System;
using System.Threading;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// The sign-in wizard of one sign-in: runs one step at a time, from the display name on, and
    /// goes where each step's result points until a step signs in. Process runs on the logic
    /// thread; Restart and Dispose may come from an interface's thread and take effect on the
    /// next Process, except that Dispose withdraws the step's request at once.
    /// Steps may go on without asking while auto-login holds: it starts as given, holds while the
    /// wizard moves forward without errors and the display-name step went on by itself, and ends
    /// once a step goes back or fails.
    /// </summary>
    public class LoginLogic : IDisposable
    {
        private readonly LoginHandlerFactory _loginHandlerFactory;
        private readonly IActionCenterProvider _actionCenter;
        private readonly LoginData _loginData;
        private bool _autoLogin;
        private string _providedControllerUrl;
        private string _restartUrl;
        private volatile bool _disposed;

        private ILoginHandler _handler;
        private LoginState _state = LoginState.DisplayName;
        private LoginState _stateBeforeOnBoarding = LoginState.SelectedProvider;
        private ErrorMessage _errorMessage;
        private ErrorMessage _logoutError;

        public LoginLogic(LoginHandlerFactory loginHandlerFactory, IActionCenterProvider actionCenter, LoginData loginData, bool autoLogin,
            string mimeLoginUrl)
        {
            _loginHandlerFactory = loginHandlerFactory;
            _actionCenter = actionCenter;
            _loginData = loginData;
            _autoLogin = autoLogin;
            _providedControllerUrl = mimeLoginUrl;
        }

        /// <summary>
        /// One pass of the current step; true once signed in. A logout error is shown with the
        /// first step that asks the user.
        /// </summary>
        public bool Process(ErrorMessage logoutError)
        {
            if (_disposed)
            {
                StopHandler();
                return false;
            }

            var restartUrl = Interlocked.Exchange(ref _restartUrl, null);
            if (restartUrl != null)
            {
                Log.Info("Restarting the sign-in with a login URL.");
                StopHandler();
                _providedControllerUrl = restartUrl;
                _state = LoginState.DisplayName;
                _errorMessage = null;
            }

            _logoutError = ErrorMessage.HasError(logoutError) ? logoutError : _logoutError;
            if (_handler == null)
            {
                _handler = CreateHandler(_state);
                if (_handler.Start(_autoLogin, _errorMessage, _logoutError))
                {
                    _logoutError = null;
                }

                _errorMessage = null;
            }

            var result = _handler.Process();
            if (result == null)
            {
                return false;
            }

            _handler = null;
            if (result.LoginState == LoginState.LoggedIn)
            {
                Log.Info("Signed in.");
                _actionCenter.StatusMessage = null;
                return true;
            }

            Log.Debug($"[LoginLogic: step '{_state}' -> '{result.LoginState}']");
            _autoLogin = _autoLogin && result.ErrorMessage == null && result.LoginState > _state &&
                         (_state != LoginState.DisplayName || result.ShouldAutoLogin);
            if (_state == LoginState.ControllerUrl)
            {
                // A provided URL is taken once; coming back to the step asks for the URL.
                _providedControllerUrl = null;
            }

            if (result.LoginState == LoginState.OnBoardingOtp)
            {
                _stateBeforeOnBoarding = _state;
            }

            _state = result.LoginState;
            _errorMessage = result.ErrorMessage;
            return false;
        }

        /// <summary>
        /// Starts the wizard over with the URL as the controller URL, as if it had been typed.
        /// </summary>
        public void Restart(string encodedMimeUrl)
        {
            _restartUrl = encodedMimeUrl;
        }

        /// <summary>
        /// Ends the wizard: the step's request is withdrawn and later passes do nothing.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            _handler?.Stop();
        }

        private void StopHandler()
        {
            _handler?.Stop();
            _handler = null;
        }

        private ILoginHandler CreateHandler(LoginState state)
        {
            switch (state)
            {
                case LoginState.DisplayName:
                    return _loginHandlerFactory.CreateDisplayNameHandler();
                case LoginState.ControllerUrl:
                    return _loginHandlerFactory.CreateControllerUrlLoginHandler(_providedControllerUrl, _loginData);
                case LoginState.TrustCertificate:
                    return _loginHandlerFactory.CreateTrustCertificateLoginHandler(_loginData);
                case LoginState.IdentityProvider:
                    return _loginHandlerFactory.CreateIdentityProviderLoginHandler(_loginData);
                case LoginState.SelectedProvider:
                    return _loginHandlerFactory.CreateFromProvider(_loginData);
                case LoginState.OnBoardingOtp:
                    return _loginHandlerFactory.CreateOnBoardingOtpLoginHandler(_loginData, _stateBeforeOnBoarding);
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, "No sign-in step for this state.");
            }
        }
    }
}
