using System.Collections.Generic;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    /// <summary>
    /// A snapshot of the state a screen is built from; it does not follow later changes.
    /// </summary>
    public class ModelData
    {
        /// <summary>
        /// The connection status name in lower case; it picks the screen.
        /// </summary>
        public string View { get; set; }

        public string DisplayName { get; set; }

        public string StatusMessage { get; set; }

        public List<Site> Sites { get; set; }

        /// <summary>
        /// The apps the gateways sent, by id.
        /// </summary>
        public Dictionary<string, ClientApp> Apps { get; set; }

        /// <summary>
        /// The pending actions; once signed in, a sign-in step among them is a renewal prompt.
        /// </summary>
        public List<IAction> Prompts { get; set; }
    }
}
