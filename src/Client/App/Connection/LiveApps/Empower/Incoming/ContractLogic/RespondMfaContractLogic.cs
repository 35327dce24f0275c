using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the one-time code to the pending one-time-password remedy. No legacy contract carries
    /// a code, so the prompt is found by its type, not by the id.
    /// </summary>
    public class RespondMfaContractLogic : ContractLogicBase<RespondMfaContract>
    {
        public RespondMfaContractLogic(RespondMfaContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.GetPending<OtpAction>().Answer(Contract.Pin);
        }
    }
}
