using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the password to the renewal prompt with this id, in the prompt's own contract form.
    /// </summary>
    public class RespondRenewCredentialsContractLogic : ContractLogicBase<RespondCredentialsContract>
    {
        public RespondRenewCredentialsContractLogic(RespondCredentialsContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.Answer(Contract.Id, Contract);
        }
    }
}
