using System.Linq;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.View
{
    /// <summary>
    /// Builds the screen of a signed-in session from the model; a prompt without a legacy form is
    /// left out of it.
    /// </summary>
    public class ConnectedView
    {
        private readonly EmpowerActionCenter _actionCenter;

        public ConnectedView(EmpowerActionCenter actionCenter)
        {
            _actionCenter = actionCenter;
        }

        public object GetContract(ModelData model)
        {
            return new ConnectedViewContract
            {
                View = model.View,
                DisplayName = model.DisplayName,
                StatusMessage = model.StatusMessage,
                Sites = model.Sites.Select(site => new LiveServiceContract
                {
                    Name = site.Name,
                    Connected = site.Connected,
                    Gateway = site.ConnectedGateway
                }).ToList(),
                Prompts = model.Prompts
                    .Select(prompt => prompt.CreateContract(_actionCenter.GetId(prompt)))
                    .Where(contract => contract != null)
                    .ToList()
            };
        }
    }
}
