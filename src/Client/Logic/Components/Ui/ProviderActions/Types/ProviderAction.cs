using System;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Ui.ProviderActions.Types
{
    /// <summary>
    /// Base of the actions: an answer raises OnUserInput and a cancel raises OnCancel, for the
    /// logic that requested the input. Without an override the legacy interface has no form for
    /// the action: its contract and contract type are null and answers are ignored.
    /// </summary>
    public abstract class ProviderAction : IAction
    {
        public event Action OnUserInput;
        public event Action OnCancel;

        public ErrorMessage ErrorMessage { get; set; }

        public virtual Type ContractType => null;

        public virtual LiveActionContract CreateContract(string id)
        {
            return null;
        }

        public virtual void SubmitResponse(LiveActionContract contract)
        {
            Log.Warn($"[{GetType().Name}: the legacy interface cannot answer this action]");
        }

        public void Cancel()
        {
            OnCancel?.Invoke();
        }

        protected void RaiseUserInput()
        {
            OnUserInput?.Invoke();
        }

        /// <summary>
        /// Sets the fields every contract has: the id and the action's error.
        /// </summary>
        protected T FillContract<T>(T contract, string id) where T : LiveActionContract
        {
            contract.Id = id;
            contract.ErrorMessage = ErrorMessage?.Message;
            contract.HasError = ErrorMessage.HasError(ErrorMessage);
            return contract;
        }

        /// <summary>
        /// The answer as the action's contract type, or null, with a warning, for another type.
        /// </summary>
        protected T ReadContract<T>(LiveActionContract contract) where T : LiveActionContract
        {
            if (contract is T typed)
            {
                return typed;
            }

            Log.Warn($"[{GetType().Name}: answer is not a {typeof(T).Name}, ignored]");
            return null;
        }
    }
}
