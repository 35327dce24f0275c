using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Types;
using Shared.Utility;

namespace Shared.Client.App.Connection.LiveApps.Empower.Types
{
    /// <summary>
    /// The action center as the Empower interface sees it: pending actions get ids of this
    /// connection's own, and each command finds the step or prompt it answers. A command for an
    /// action that is not pending fails with InvalidOperationException; ids are never reused.
    /// </summary>
    public class EmpowerActionCenter
    {
        private readonly BiDirectionalDictionary<IAction> _actionIds = new BiDirectionalDictionary<IAction>();

        public EmpowerActionCenter(IActionCenterConsumer consumer)
        {
            Consumer = consumer;
        }

        public IActionCenterConsumer Consumer { get; }

        /// <summary>
        /// The sign-in step shown now, the first pending one; null when none is pending.
        /// </summary>
        public IViewAction CurrentViewAction => Consumer.GetPendingConsumerActions().OfType<IViewAction>().FirstOrDefault();

        public T GetCurrentStep<T>() where T : class, IViewAction
        {
            if (CurrentViewAction is T step)
            {
                return step;
            }

            throw new InvalidOperationException($"No {typeof(T).Name} step is pending.");
        }

        public T GetPending<T>() where T : class, IAction
        {
            var action = Consumer.GetPendingConsumerActions().OfType<T>().FirstOrDefault();
            if (action == null)
            {
                throw new InvalidOperationException($"No {typeof(T).Name} is pending.");
            }

            return action;
        }

        /// <summary>
        /// The same action keeps its id on every call.
        /// </summary>
        public string GetId(IAction action)
        {
            lock (_actionIds)
            {
                if (!_actionIds.GetIdFromObject(action, out var id))
                {
                    id = IdGenerator.GenerateNewId();
                    _actionIds.AddObject(action, id);
                }

                return id;
            }
        }

        /// <summary>
        /// An action that is no longer pending counts as unknown.
        /// </summary>
        public IAction GetAction(string id)
        {
            IAction action = null;
            lock (_actionIds)
            {
                if (id != null)
                {
                    _actionIds.GetObjectFromId(id, out action);
                }
            }

            if (action == null || !Consumer.GetPendingConsumerActions().Contains(action))
            {
                throw new InvalidOperationException($"Could not find task:{id}");
            }

            return action;
        }

        /// <summary>
        /// The pending action with this id, which must be a T.
        /// </summary>
        public T GetAction<T>(string id) where T : class, IAction
        {
            return GetAction(id) as T ?? throw new InvalidOperationException($"Task {id} cannot take this answer.");
        }

        /// <summary>
        /// Answers a prompt the way the legacy interface does: the answer's fields are read into
        /// the prompt's own contract type, which must be expectedContractType when one is given.
        /// </summary>
        public void Answer(string id, object answer, Type expectedContractType = null)
        {
            var action = GetAction(id);
            if (action.ContractType == null || (expectedContractType != null && action.ContractType != expectedContractType))
            {
                throw new InvalidOperationException($"Task {id} cannot take this answer.");
            }

            action.SubmitResponse(JObject.FromObject(answer).ToObject(action.ContractType) as LiveActionContract);
        }

        public ModelData CreateModel()
        {
            return new ModelData
            {
                View = Consumer.ConnectionStatus.ToString().ToLowerInvariant(),
                DisplayName = Consumer.DisplayName,
                StatusMessage = Consumer.StatusMessage,
                Sites = Consumer.Sites,
                Apps = Consumer.Apps,
                Prompts = Consumer.GetPendingConsumerActions()
            };
        }
    }
}
