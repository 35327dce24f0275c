using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Submits the pending sign-in step as it is; the step itself must be the FIDO2 one, which this
    /// cannot check.
    /// </summary>
    public class LoginMfaFido2ContractLogic : ContractLogicBase<EmptyContract>
    {
        public LoginMfaFido2ContractLogic(EmptyContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.GetCurrentStep<LoginAction>().Submit();
        }
    }
}
