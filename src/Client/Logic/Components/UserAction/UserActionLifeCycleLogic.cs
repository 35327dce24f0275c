using System.Collections.Generic;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Debug;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Shows what the signed-in session has for the user (message of the day, password warning,
    /// remedies) as pending actions and ends each when the user answers or cancels it. Consumables
    /// and answers may arrive from any thread. A password asked for by a remedy goes to the
    /// controller on the next pass and the action ends only when the controller takes it. The
    /// legacy interface has forms for the message and, with a credentials provider, the password
    /// remedies only; one-time-password and reason remedies end at once.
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
        /// The password actions answered and not yet sent to the controller.
        /// </summary>
        private readonly List<EnterPasswordAction> _answered = new List<EnterPasswordAction>();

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
        /// Called on each signed-in pass: sends the passwords answered since the last pass, and not
        /// cancelled since, to the controller. Other actions end on whichever thread they are
        /// answered.
        /// </summary>
        public void Process(Time currentTime)
        {
            List<EnterPasswordAction> answered;
            lock (_lock)
            {
                answered = _answered.FindAll(action => _actions.ContainsKey(action));
                _answered.Clear();
            }

            foreach (var action in answered)
            {
                SendPassword(action);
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
                default:
                    return null;
            }
        }

        /// <summary>
        /// A password waits for the next pass; an action answered again before then is sent once,
        /// with the last password.
        /// </summary>
        private void Answered(ProviderAction action)
        {
            if (action is EnterPasswordAction enterPassword)
            {
                lock (_lock)
                {
                    if (_actions.ContainsKey(action) && !_answered.Contains(enterPassword))
                    {
                        _answered.Add(enterPassword);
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
