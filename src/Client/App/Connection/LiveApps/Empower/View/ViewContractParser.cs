/*
 * Picks the view contract that matches the model's current view name, reusing one LoginView and
 * one ConnectedView, both built around the same EmpowerActionCenter.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.View
{
    public class ViewContractParser
    {
        private readonly LoginView _loginView;
        private readonly ConnectedView _connectedView;


        public ViewContractParser(EmpowerActionCenter empowerActionCenter)
        {
            _loginView = new LoginView(empowerActionCenter);
            _connectedView = new ConnectedView(empowerActionCenter);
        }

        public object GetViewData(IViewAction viewAction, ModelData model)
        {
            // Four connection states share the connected view; any other name, null included,
            // falls to the login view, which reads viewAction instead of the model.
            switch (model.View)
            {
                case "connected":
                case "connecting":
                case "noneconnected":
                case "partiallyconnected":
                    return _connectedView.GetContract(model);
                case "disconnecting":
                    return DisconnectingView.GetContract();
                default:
                    return _loginView.GetContract(viewAction);
            }
        }

    }
}
