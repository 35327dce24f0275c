using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the certificate enter-password prompt with this id.
    /// </summary>
    public class RespondEnterPasswordCertificateContractLogic : ContractLogicBase<RespondGenericContract>
    {
        public RespondEnterPasswordCertificateContractLogic(RespondGenericContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // The generic contract is shared with other answers; this type alone marks it as the
            // certificate enter-password answer.
            actionCenter.Answer(Contract.Id, Contract, typeof(LiveEnterPasswordCertificateActionContract));
        }
    }
}
