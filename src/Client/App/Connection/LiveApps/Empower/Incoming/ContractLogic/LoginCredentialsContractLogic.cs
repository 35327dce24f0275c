using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Fills in and submits the pending credentials step.
    /// </summary>
    public class LoginCredentialsContractLogic : ContractLogicBase<LoginCredentialsContract>
    {
        public LoginCredentialsContractLogic(LoginCredentialsContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // All three fields must be set before Submit.
            var step = actionCenter.GetCurrentStep<CredentialsLoginAction>();
            step.Username = Contract.Username;
            step.Password = Contract.Password;
            step.RememberMe = Contract.RememberMe;
            // The step is submitted with the username, password and RememberMe taken from the
            // contract.
            step.Submit();
        }
    }
}
