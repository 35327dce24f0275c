using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the certificate renewal prompt with this id, in the prompt's own contract form.
    /// </summary>
    public class RespondRenewCertificateContractLogic : ContractLogicBase<RespondGenericContract>
    {
        public RespondRenewCertificateContractLogic(RespondGenericContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.Answer(Contract.Id, Contract);
        }
    }
}
