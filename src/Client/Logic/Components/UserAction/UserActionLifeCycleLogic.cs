using System.Collections.Generic;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Shows what the signed-in session has for the user (message of the day, password warning,
    /// remedies) as pending actions and ends each when the user answers or cancels it. Consumables
    /// and answers may arrive from any thread.
    /// </summary>
    public class UserActionLifeCycleLogic : IRemedyConsumer, IUserActionInteractionProvider
    {
        private readonly IActionCenterProvider _actionCenter;
        private readonly object _lock = new object();

        /// <summary>
        /// The actions shown and not yet ended, each with the listener to tell when it ends.
        /// </summary>
        private readonly Dictionary<ProviderAction, IUserActionEndListener> _actions = new Dictionary<ProviderAction, IUserActionEndListener>();

        private ProviderAction _interaction;

        public UserActionLifeCycleLogic(IActionCenterProvider actionCenter)
        {
            _actionCenter = actionCenter;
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
        /// Called on each signed-in pass. Actions are shown when consumed and ended when answered,
        /// on whichever thread that happens, so a pass has nothing left to advance.
        /// </summary>
        public void Process(Time currentTime)
        {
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

            action.OnUserInput += () => End(action);
            action.OnCancel += () => End(action);
            lock (_lock)
            {
                _actions[action] = listener;
            }

            _actionCenter.RequestNewInput(action);
            return action;
        }

        private static ProviderAction CreateAction(IConsumable consumable)
        {
            switch (consumable)
            {
                case MotdConsumable motd:
                    return new MotdAction(motd.Message);
                case PasswordWarningConsumable warning:
                    return new DisplayMessageAction(string.IsNullOrEmpty(warning.Expires)
                        ? warning.Message
                        : $"{warning.Message} ({warning.Expires})");
                default:
                    return null;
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
