using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the password to the renewal prompt with this id; the prompt keeps its username.
    /// </summary>
    public class RespondRenewCredentialsContractLogic : ContractLogicBase<RespondCredentialsContract>
    {
        public RespondRenewCredentialsContractLogic(RespondCredentialsContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            var prompt = actionCenter.GetAction<CredentialsLoginAction>(Contract.Id);
            prompt.Password = Contract.Password;
            prompt.Submit();
        }
    }
}
