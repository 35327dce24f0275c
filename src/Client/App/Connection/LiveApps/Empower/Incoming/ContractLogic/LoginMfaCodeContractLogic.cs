using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Login.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Fills in and submits the pending one-time-password step.
    /// </summary>
    public class LoginMfaCodeContractLogic : ContractLogicBase<LoginMfaCodeContract>
    {
        public LoginMfaCodeContractLogic(LoginMfaCodeContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            var step = actionCenter.GetCurrentStep<OnBoardingOtpAction>();
            // The contract's Pin becomes the one-time password, which must be set before Submit.
            step.Otp = Contract.Pin;
            step.Submit();
        }
    }
}
