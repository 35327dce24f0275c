using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.UserAction;

namespace Shared.Client.Logic.Components.ClientApps
{
    /// <summary>
    /// Builds each session's client-app logic on the apps the session's gateways send; remedies
    /// are shown through the session's user-action logic.
    /// </summary>
    public class ClientAppsFactory
    {
        private readonly IActionCenterProvider _actionCenter;
        private readonly IAppLauncher _appLauncher;

        public ClientAppsFactory(IActionCenterProvider actionCenter, IAppLauncher appLauncher)
        {
            _actionCenter = actionCenter;
            _appLauncher = appLauncher;
        }

        public ClientAppLogic Create(SitesLogic sitesLogic, UserActionLifeCycleLogic userActionLifeCycleLogic)
        {
            return new ClientAppLogic(_actionCenter, sitesLogic.ClientAppSource, userActionLifeCycleLogic, _appLauncher);
        }
    }
}
