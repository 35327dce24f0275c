using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the one-time code to the one-time-password remedy with this id. No legacy contract
    /// carries a code, so the code goes to the prompt itself.
    /// </summary>
    public class RespondMfaContractLogic : ContractLogicBase<RespondMfaContract>
    {
        public RespondMfaContractLogic(RespondMfaContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.GetAction<OtpAction>(Contract.Id).Answer(Contract.Pin);
        }
    }
}
