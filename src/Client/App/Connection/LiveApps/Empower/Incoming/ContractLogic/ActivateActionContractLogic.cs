using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the user action with this id in its own contract form.
    /// </summary>
    public class ActivateActionContractLogic : ContractLogicBase<UserActionContract>
    {
        public ActivateActionContractLogic(UserActionContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.Answer(Contract.Id, Contract);
        }
    }
}
