using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the SAML renewal prompt with this id: it signs in again, as Continue does.
    /// </summary>
    public class RespondRenewSamlContractLogic : ContractLogicBase<RespondGenericContract>
    {
        public RespondRenewSamlContractLogic(RespondGenericContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.GetAction<SamlLoginAction>(Contract.Id).Submit();
        }
    }
}
