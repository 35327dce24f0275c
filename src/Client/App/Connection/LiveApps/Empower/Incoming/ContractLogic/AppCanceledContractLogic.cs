using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Abandons the client app being started.
    /// </summary>
    public class AppCanceledContractLogic : ContractLogicBase<AppCanceledContract>
    {
        public AppCanceledContractLogic(AppCanceledContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // Goes straight to the consumer; no pending step or action id is looked up.
            actionCenter.Consumer.CancelApp();
        }
    }
}
