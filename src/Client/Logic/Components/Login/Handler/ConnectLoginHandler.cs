using System.IO;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;
using Shared.Http.Exceptions;

namespace Shared.Client.Logic.Components.Login.Handler
{
    /// <summary>
    /// Base of the steps that sign in at the controller. A sign-in ends the step as LoggedIn, or
    /// as OnBoardingOtp with the seed in LoginData when the controller wants a second factor
    /// enrolled first; a failure is shown with the step, which then asks again. A cancel is seen
    /// at once, also while a request runs, so that the request's answer can be dropped.
    /// </summary>
    public abstract class ConnectLoginHandler<TAction> : LoginHandler<TAction> where TAction : LoginAction, new()
    {
        private bool _canceled;

        protected ConnectLoginHandler(IActionCenterProvider actionCenter, IControllerLoginApi controllerLoginApi, LoginData loginData)
            : base(actionCenter)
        {
            ControllerLoginApi = controllerLoginApi;
            LoginData = loginData;
            Action.OnCancel += MarkCanceled;
        }

        protected IControllerLoginApi ControllerLoginApi { get; }

        protected LoginData LoginData { get; }

        /// <summary>
        /// Runs the sign-in; true when the step ended signed in, with the VPN certificate stored
        /// for the next start.
        /// </summary>
        protected bool Connect(TAction action, System.Action signIn)
        {
            try
            {
                signIn();
            }
            catch (OnBoardingOtpException e)
            {
                Log.Info("The controller asks for a second factor to on-board this device.");
                ActionCenter.StatusMessage = e.OtpMessage;
                if (InitializeOnBoardingOtpSeed(action))
                {
                    Finish(LoginState.OnBoardingOtp);
                }

                return false;
            }
            catch (RadiusReinitializeException e)
            {
                Log.Info("The RADIUS challenge ended; asking for a new one.");
                if (InitializeOnBoardingOtpSeed(action))
                {
                    ShowError(action, new UiError(new ErrorMessage(e.ExtraMessage ?? e.Message), null));
                    RequestNewInput(action);
                }

                return false;
            }
            catch (ErrorMessageException e)
            {
                ShowError(action, e.UiError);
                RequestNewInput(action);
                return false;
            }
            catch (HttpSeeOtherException e)
            {
                ContinueElsewhere(action, e);
                return false;
            }
            catch (HttpException e)
            {
                // An on-boarding refusal, or another refusal the sign-in passed on.
                Log.Warn($"Sign-in was refused with HTTP {e.StatusCode}.");
                var message = e is HttpPreconditionFailedException ? DisplayMessages.OnBoardingFailedError : DisplayMessages.LoginFailed;
                ShowError(action, new UiError(new ErrorMessage(message), null));
                RequestNewInput(action);
                return false;
            }
            catch (IOException e)
            {
                ShowError(action, new UiError(new ErrorMessage(e.Message), null));
                RequestNewInput(action);
                return false;
            }

            if (_canceled)
            {
                // The pending cancel ends the step on the next pass.
                return false;
            }

            ControllerLoginApi.StoreClientCertificate();
            Finish(LoginState.LoggedIn);
            return true;
        }

        /// <summary>
        /// The on-boarding second factor: sends the one-time password for the seed in LoginData,
        /// then fetches the entitlement tokens. A cancel during the request keeps only the
        /// on-boarding cookie of the answer.
        /// </summary>
        protected void SendOnBoardingOtp(string otp)
        {
            ControllerLoginApi.ValidateOnBoardingOtp(LoginData.OnBoardingOtpSeed, otp, ref _canceled);
            if (!_canceled)
            {
                ControllerLoginApi.RetrieveEntitlementToken(LoginData);
            }
        }

        /// <summary>
        /// The controller redirected the sign-in to an external page; a kind without one shows it
        /// as a failed sign-in and asks again.
        /// </summary>
        protected virtual void ContinueElsewhere(TAction action, HttpSeeOtherException e)
        {
            Log.Warn($"Sign-in was redirected to '{e.Location}'.");
            ShowError(action, new UiError(new ErrorMessage(DisplayMessages.LoginFailed), null));
            RequestNewInput(action);
        }

        /// <summary>
        /// Shows a failure with the step: the global error as the step's error.
        /// </summary>
        protected virtual void ShowError(TAction action, UiError error)
        {
            action.ErrorMessage = error.GlobalError ?? error.LocalError;
        }

        /// <summary>
        /// Asks the controller for a new on-boarding seed; a failure is shown with the step.
        /// </summary>
        private bool InitializeOnBoardingOtpSeed(TAction action)
        {
            try
            {
                LoginData.OnBoardingOtpSeed = ControllerLoginApi.InitializeOnBoardingOtpSeed();
                return true;
            }
            catch (ErrorMessageException e)
            {
                ShowError(action, e.UiError);
                RequestNewInput(action);
                return false;
            }
        }

        private void MarkCanceled()
        {
            _canceled = true;
        }
    }
}
