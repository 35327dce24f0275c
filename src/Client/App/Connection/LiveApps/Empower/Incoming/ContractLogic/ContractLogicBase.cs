using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// One interface command with its arguments. Execute carries it to the action center; it
    /// throws InvalidOperationException, having changed nothing, when the step or prompt it
    /// answers is not pending.
    /// </summary>
    public abstract class ContractLogicBase<TContract>
    {
        protected ContractLogicBase(TContract contract)
        {
            Contract = contract;
        }

        protected TContract Contract { get; }

        public abstract void Execute(EmpowerActionCenter actionCenter);
    }
}
