using System;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// Shows the message of the day; any answer or a cancel dismisses it.
    /// </summary>
    public class MotdAction : DisplayMessageAction
    {
        public MotdAction(string message) : base(message)
        {
        }

        public override Type ContractType => typeof(LiveMotdActionContract);

        public override LiveActionContract CreateContract(string id)
        {
            return FillContract(new LiveMotdActionContract(Message), id);
        }
    }
}
