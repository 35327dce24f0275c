using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
    /// <summary>
    /// Runs the Empower interface's commands and answers each with the screen it leads to. A
    /// command that fails throws to the caller, and the interface gets no screen for it.
    /// </summary>
    public class EmpowerIncomingContractLogic
    {
        private readonly EmpowerActionCenter _actionCenter;
        private readonly ViewContractParser _viewContractParser;

        public EmpowerIncomingContractLogic(EmpowerActionCenter actionCenter)
        {
            _actionCenter = actionCenter;
            _viewContractParser = new ViewContractParser(actionCenter);
        }

        public object ContractResponse<TContract>(ContractLogicBase<TContract> contractLogic)
        {
            contractLogic.Execute(_actionCenter);
            return GetView();
        }

        /// <summary>
        /// The screen for the current state.
        /// </summary>
        public object GetView()
        {
            return _viewContractParser.GetViewData(_actionCenter.CurrentViewAction, _actionCenter.CreateModel());
        }

        /// <summary>
        /// Signs out and forgets the credentials; with quit the service shuts down as well.
        /// </summary>
        public void Logout(bool quit = false)
        {
            _actionCenter.Consumer.Logout(null);
            if (quit)
            {
                _actionCenter.Consumer.Shutdown();
            }
        }
    }
}
