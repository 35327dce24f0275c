using System;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// Shows a message the user only acknowledges; any answer or a cancel dismisses it.
    /// </summary>
    public class DisplayMessageAction : ProviderAction
    {
        public DisplayMessageAction(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override Type ContractType => typeof(LiveDisplayMessageActionContract);

        public override LiveActionContract CreateContract(string id)
        {
            return FillContract(new LiveDisplayMessageActionContract(Message), id);
        }

        /// <summary>
        /// The contract's content is ignored: any reply, whatever it holds, only tells that the
        /// user has seen the message.
        /// </summary>
        public override void SubmitResponse(LiveActionContract contract)
        {
            RaiseUserInput();
        }
    }
}
