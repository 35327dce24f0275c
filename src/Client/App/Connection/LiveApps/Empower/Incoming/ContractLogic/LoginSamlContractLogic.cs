using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Submits the pending SAML step (Continue after signing in on the external page).
    /// </summary>
    public class LoginSamlContractLogic : ContractLogicBase<LoginSamlContract>
    {
        public LoginSamlContractLogic(LoginSamlContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.GetCurrentStep<SamlLoginAction>().Submit();
        }
    }
}
