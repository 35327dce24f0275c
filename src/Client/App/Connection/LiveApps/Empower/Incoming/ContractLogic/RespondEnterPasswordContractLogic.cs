using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the password to the enter-password prompt with this id.
    /// </summary>
    public class RespondEnterPasswordContractLogic : ContractLogicBase<RespondCredentialsContract>
    {
        public RespondEnterPasswordContractLogic(RespondCredentialsContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // The credentials contract carries the password, and this type sends it to the
            // credentials enter-password prompt with this id.
            actionCenter.Answer(Contract.Id, Contract, typeof(LiveEnterPasswordCredentialsActionContract));
        }
    }
}
