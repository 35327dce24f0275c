using System;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// Shows the message of the day; any answer or a cancel dismisses it.
    /// </summary>
    public class MotdAction : ProviderAction
    {
        public MotdAction(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override Type ContractType => typeof(LiveMotdActionContract);

        public override LiveActionContract CreateContract(string id)
        {
            return FillContract(new LiveMotdActionContract(Message), id);
        }

        public override void SubmitResponse(LiveActionContract contract)
        {
            RaiseUserInput();
        }
    }
}
