using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the reason to the prompt with this id, in the prompt's own contract form.
    /// </summary>
    public class RespondReasonContractLogic : ContractLogicBase<RespondReasonContract>
    {
        public RespondReasonContractLogic(RespondReasonContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.Answer(Contract.Id, Contract);
        }
    }
}
