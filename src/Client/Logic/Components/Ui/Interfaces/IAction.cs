using System;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    /// <summary>
    /// One request for user input, pending in the action center until it is removed. Interfaces
    /// get it as a contract and answer with one of the same type.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// The contract type an answer is converted to; null when the legacy interface has no
        /// form for the action.
        /// </summary>
        Type ContractType { get; }

        /// <summary>
        /// Null when the legacy interface has no form for the action.
        /// </summary>
        LiveActionContract CreateContract(string id);

        void SubmitResponse(LiveActionContract contract);

        void Cancel();
    }
}
