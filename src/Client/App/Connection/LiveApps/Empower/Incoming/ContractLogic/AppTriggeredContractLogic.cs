using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Starts the client app with this id; whether it can start is decided elsewhere.
    /// </summary>
    public class AppTriggeredContractLogic : ContractLogicBase<AppTriggeredContract>
    {
        public AppTriggeredContractLogic(AppTriggeredContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            actionCenter.Consumer.TriggerApp(Contract.Id);
        }
    }
}
