using System.Collections.Generic;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Debug;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Shows what the signed-in session has for the user (message of the day, password warning,
    /// remedies) as pending actions and ends each when the user answers or cancels it. Consumables
    /// and answers may arrive from any thread. A password or one-time password asked for by a
    /// remedy goes to the controller on the next pass and the action ends only when the controller
    /// takes it; a one-time-password action is shown only after the next pass got its seed from
    /// the controller. The legacy interface has forms for the message and, with a credentials
    /// provider, the password remedies only; only OtpAction.Answer takes a one-time password, and
    /// a reason prompt ends when ReasonAction.Answer is called.
    /// </summary>
    public class UserActionLifeCycleLogic : IRemedyConsumer, IUserActionInteractionProvider
    {
        private readonly IActionCenterProvider _actionCenter;
        private readonly IRemedyActionHandler _remedyActionHandler;
        private readonly IdentityProvider _identityProvider;
        private readonly object _lock = new object();

        /// <summary>
        /// The actions shown and not yet ended, each with the listener to tell when it ends.
        /// </summary>
        private readonly Dictionary<ProviderAction, IUserActionEndListener> _actions = new Dictionary<ProviderAction, IUserActionEndListener>();

        /// <summary>
        /// The password and one-time-password actions answered and not yet sent to the controller.
        /// </summary>
        private readonly List<ProviderAction> _answered = new List<ProviderAction>();

        /// <summary>
        /// The one-time-password actions not yet shown, waiting for their seed.
        /// </summary>
        private readonly List<OtpAction> _unseeded = new List<OtpAction>();

        private ProviderAction _interaction;

        public UserActionLifeCycleLogic(IActionCenterProvider actionCenter, IRemedyActionHandler remedyActionHandler, IdentityProvider identityProvider)
        {
            _actionCenter = actionCenter;
            _remedyActionHandler = remedyActionHandler;
            _identityProvider = identityProvider;
        }

        /// <summary>
        /// A null list, as a sign-in without consumables leaves it, shows nothing.
        /// </summary>
        public void Consume(List<IConsumable> consumables, ConsumableProperties properties)
        {
            if (consumables == null)
            {
                return;
            }

            foreach (var consumable in consumables)
            {
                Show(consumable, null);
            }
        }

        /// <summary>
        /// Called on each signed-in pass: asks the controller for the seeds of the new
        /// one-time-password actions and shows them, then sends the passwords answered since the
        /// last pass, and not cancelled since, to the controller. Other actions end on whichever
        /// thread they are answered.
        /// </summary>
        public void Process(Time currentTime)
        {
            List<OtpAction> unseeded;
            List<ProviderAction> answered;
            lock (_lock)
            {
                unseeded = _unseeded.FindAll(action => _actions.ContainsKey(action));
                _unseeded.Clear();
                answered = _answered.FindAll(action => _actions.ContainsKey(action));
                _answered.Clear();
            }

            foreach (var action in unseeded)
            {
                if (InitializeSeed(action))
                {
                    AskAgain(action, action.ErrorMessage);
                }
            }

            foreach (var action in answered)
            {
                if (action is OtpAction otp)
                {
                    SendOtp(otp);
                }
                else
                {
                    SendPassword((EnterPasswordAction)action);
                }
            }
        }

        public void Consume(IRemedyControlChannelAction remedy)
        {
            Show(remedy, null);
        }

        public void CreateUserInteraction(IConsumable consumable, IUserActionEndListener listener, ConsumableProperties properties)
        {
            TryRemoveExisting();
            var action = Show(consumable, listener);
            lock (_lock)
            {
                _interaction = action;
            }
        }

        public void TryRemoveExisting()
        {
            ProviderAction action;
            lock (_lock)
            {
                action = _interaction;
                _interaction = null;
                if (action != null)
                {
                    _actions.Remove(action);
                }
            }

            if (action != null)
            {
                _actionCenter.RemoveRequest(action, false);
            }
        }

        /// <summary>
        /// Null when no interface can show the consumable; its listener is told at once.
        /// </summary>
        private ProviderAction Show(IConsumable consumable, IUserActionEndListener listener)
        {
            var action = CreateAction(consumable);
            if (action == null)
            {
                Log.Warn($"[UserActionLifeCycleLogic: no user action for '{consumable}']");
                listener?.UserActionFinished();
                return null;
            }

            action.OnUserInput += () => Answered(action);
            action.OnCancel += () => End(action);
            lock (_lock)
            {
                _actions[action] = listener;
                if (action is OtpAction otp)
                {
                    _unseeded.Add(otp);
                    return action;
                }
            }

            _actionCenter.RequestNewInput(action);
            return action;
        }

        private ProviderAction CreateAction(IConsumable consumable)
        {
            switch (consumable)
            {
                case MotdConsumable motd:
                    return new MotdAction(motd.Message);
                case PasswordWarningConsumable warning:
                    return new DisplayMessageAction(string.IsNullOrEmpty(warning.Expires)
                        ? warning.Message
                        : $"{warning.Message} ({warning.Expires})");
                case RemedyDisplayMessage message:
                    return new DisplayMessageAction(message.Message);
                case RemedyEnterPassword enterPassword when _identityProvider is CredentialProvider:
                    return new EnterPasswordAction(enterPassword.Message, enterPassword.RemedyProperties);
                case RemedyOtpWithError otpWithError:
                    return new OtpAction(otpWithError.Message, otpWithError.RemedyProperties) { ErrorMessage = new ErrorMessage(otpWithError.ErrorMessage) };
                case RemedyOtp otp:
                    return new OtpAction(otp.Message, otp.RemedyProperties);
                case RemedyReason reason:
                    return new ReasonAction(reason.Message);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A password or one-time password waits for the next pass; an action answered again
        /// before then is sent once, with the last password.
        /// </summary>
        private void Answered(ProviderAction action)
        {
            if (action is EnterPasswordAction || action is OtpAction)
            {
                lock (_lock)
                {
                    if (_actions.ContainsKey(action) && !_answered.Contains(action))
                    {
                        _answered.Add(action);
                    }
                }

                return;
            }

            End(action);
        }

        /// <summary>
        /// A password the controller rejects shows the action again with the handler's error,
        /// unless it was cancelled meanwhile.
        /// </summary>
        private void SendPassword(EnterPasswordAction action)
        {
            var info = new EnterPasswordInfo
            {
                RemedyProperties = action.RemedyProperties,
                Password = action.Password
            };
            action.Password = null;

            if (_remedyActionHandler.ValidateEnterPassword(info, out var errorMessage))
            {
                End(action);
                return;
            }

            AskAgain(action, errorMessage);
        }

        /// <summary>
        /// Sends the one-time password with what the seed says (RADIUS state, push, FIDO2, extra
        /// wait). A rejected password shows the action again with the error; an ended RADIUS
        /// challenge is replaced by a new seed first. A cancel during the request does not drop a
        /// new claims token.
        /// </summary>
        private void SendOtp(OtpAction action)
        {
            var seed = action.Seed;
            var info = new OtpRequestInformation
            {
                RemedyProperties = action.RemedyProperties,
                Otp = action.Otp,
                SendPassword = (seed as PushOtp)?.SendPassword ?? false,
                State = (seed as RadiusChallenge)?.State,
                Push = seed is PushOtp,
                FIDO2 = seed is FIDO2Otp,
                Timeout = (seed as OtpSeedWithTimeout)?.Timeout ?? 0
            };
            action.Otp = null;

            ErrorMessage errorMessage;
            try
            {
                var canceled = false;
                _remedyActionHandler.ValidateOtp(_identityProvider, info, ref canceled);
                End(action);
                return;
            }
            catch (ErrorMessageException e)
            {
                errorMessage = e.UiError.GlobalError ?? e.UiError.LocalError;
            }
            catch (RadiusReinitializeException e)
            {
                Log.Info("[UserActionLifeCycleLogic: the RADIUS challenge ended; asking for a new one]");
                if (!InitializeSeed(action))
                {
                    return;
                }

                errorMessage = new ErrorMessage(e.ExtraMessage ?? e.Message);
            }

            AskAgain(action, errorMessage);
        }

        /// <summary>
        /// Without a seed the remedy cannot be answered, so the action ends.
        /// </summary>
        private bool InitializeSeed(OtpAction action)
        {
            if (_remedyActionHandler.InitializeOtpSeed(_identityProvider, action.RemedyProperties.ProviderId, out var seed))
            {
                action.Seed = seed;
                return true;
            }

            Log.Warn($"[UserActionLifeCycleLogic: no one-time password seed for {action.RemedyProperties}; the remedy ends]");
            End(action);
            return false;
        }

        /// <summary>
        /// Shows the action with the error, unless it was cancelled meanwhile.
        /// </summary>
        private void AskAgain(ProviderAction action, ErrorMessage errorMessage)
        {
            lock (_lock)
            {
                if (!_actions.ContainsKey(action))
                {
                    return;
                }

                action.ErrorMessage = errorMessage;
                _actionCenter.RequestNewInput(action);
            }
        }

        /// <summary>
        /// Ends the action once; a second answer or cancel finds it gone and does nothing.
        /// </summary>
        private void End(ProviderAction action)
        {
            IUserActionEndListener listener;
            lock (_lock)
            {
                if (!_actions.TryGetValue(action, out listener))
                {
                    return;
                }

                _actions.Remove(action);
                if (_interaction == action)
                {
                    _interaction = null;
                }
            }

            _actionCenter.RemoveRequest(action, false);
            listener?.UserActionFinished();
        }
    }
}
