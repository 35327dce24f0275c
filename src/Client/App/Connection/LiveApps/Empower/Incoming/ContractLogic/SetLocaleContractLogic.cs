using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Changes the locale; no step needs to be pending.
    /// </summary>
    public class SetLocaleContractLogic : ContractLogicBase<SetLocaleContract>
    {
        public SetLocaleContractLogic(SetLocaleContract contract) : base(contract)
        {
        }

        public override void Execute(EmpowerActionCenter actionCenter)
        {
            // Handed straight to the consumer, so the locale changes whether or not any sign-in
            // step is pending.
            actionCenter.Consumer.SetLocale(Contract.Locale);
        }
    }
}
