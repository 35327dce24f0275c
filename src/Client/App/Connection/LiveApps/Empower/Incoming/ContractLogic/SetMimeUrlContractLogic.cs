using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Restarts sign-in with an encoded sign-in URL; a display name given with it first answers a
    /// pending display-name step, and is dropped when none is pending.
    /// </summary>
    public class SetMimeUrlContractLogic : ContractLogicBase<SetMimeUrlContract>
    {
        public SetMimeUrlContractLogic(SetMimeUrlContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            if (!string.IsNullOrEmpty(Contract.DisplayName) && actionCenter.CurrentViewAction is SetDisplayNameAction step)
            {
                step.DisplayName = Contract.DisplayName;
                step.Submit();
            }

            actionCenter.Consumer.SetEncodedMimeUrl(Contract.Url);
        }
    }
}
