using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Changes the auto-start setting; no step needs to be pending.
    /// </summary>
    public class SetAutoStartContractLogic : ContractLogicBase<SetAutoStartContract>
    {
        public SetAutoStartContractLogic(SetAutoStartContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // Goes straight to the consumer; no pending step or action id is involved.
            actionCenter.Consumer.SetAutoStart(Contract.AutoStart);
        }
    }
}
