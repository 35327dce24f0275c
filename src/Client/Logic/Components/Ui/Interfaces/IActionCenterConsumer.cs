using System;
using System.Collections.Generic;
using Shared.Client.App;
using Shared.Client.App.Connection;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    /// <summary>
    /// The interfaces' side of the action center: each event tells of changed state, which the
    /// properties then hold; the methods carry the interfaces' commands to the business logic.
    /// </summary>
    public interface IActionCenterConsumer
    {
        event Action OnPendingConsumerActionsUpdated;
        event Action<ConnectionStatus> OnConnectionStatus;
        event Action<string> OnStatusMessageUpdated;
        event Action<string> OnDisplayNameUpdated;
        event Action<List<Site>> OnSitesUpdated;
        event Action<Dictionary<string, ClientApp>> OnAppsUpdated;
        event Action OnPendingUpdateChanged;
        event Action<List<LiveEntitlementsInfo>> OnEntitlementTokenUpdated;
        event Action<LiveTunServiceContract> OnTunDriverSettingsChanged;

        List<Site> Sites { get; }

        Dictionary<string, ClientApp> Apps { get; }

        AppSettings AppSettings { get; }

        string IdentityProviderName { get; }

        string DisplayName { get; }

        ConnectionStatus ConnectionStatus { get; }

        string StatusMessage { get; }

        List<RingfenceRuleContract> RingfenceRules { get; }

        List<LiveEntitlementsInfo> EntitlementTokens { get; }

        LiveTunServiceContract TunServiceSettings { get; }

        bool HasPendingVersionUpdate { get; }

        /// <summary>
        /// A copy, in the order the actions were requested.
        /// </summary>
        List<IAction> GetPendingConsumerActions();

        void Ready(ReadyParams readyParams);

        void Logout(ErrorMessage message, bool removeCredentials = true);

        void Shutdown();

        void SetAutoStart(bool autoStart);

        void SetEncodedMimeUrl(string url);

        void SetLocale(string locale);

        void ConfirmVersionUpdate();

        void WipeData();

        void ReinitializeConnections();

        /// <summary>
        /// The user picked the client app with this id; CancelApp abandons the pick.
        /// </summary>
        void TriggerApp(string appId);

        void CancelApp();
    }
}
