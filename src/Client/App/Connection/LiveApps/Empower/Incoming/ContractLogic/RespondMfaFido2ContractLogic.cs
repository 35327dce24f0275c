using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the FIDO2 prompt with this id, in the prompt's own contract form.
    /// </summary>
    public class RespondMfaFido2ContractLogic : ContractLogicBase<RespondGenericContract>
    {
        public RespondMfaFido2ContractLogic(RespondGenericContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.Answer(Contract.Id, Contract);
        }
    }
}
