using System;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Tells of a new client version; UpdateState is "show-link", "informed" or "confirmed". An
    /// answer confirms the update, a cancel dismisses it.
    /// </summary>
    public class NewClientUpdateAction : ProviderAction
    {
        public string UpdateState { get; set; }

        public string UpdateLink { get; set; }

        public override Type ContractType => typeof(LiveNewClientUpdateContract);

        public override LiveActionContract CreateContract(string id)
        {
            var contract = FillContract(new LiveNewClientUpdateContract(), id);
            contract.UpdateState = UpdateState;
            contract.UpdateLink = UpdateLink;
            return contract;
        }

        public override void SubmitResponse(LiveActionContract contract)
        {
            if (ReadContract<LiveNewClientUpdateContract>(contract) != null)
            {
                RaiseUserInput();
            }
        }
    }
}
