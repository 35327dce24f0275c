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
    /// The business logic's side of the action center: it publishes state and requests input,
    /// and hears the interfaces' commands through the events. Setters reach the interfaces only
    /// while ShouldNotifyConsumer is true.
    /// </summary>
    public interface IActionCenterProvider
    {
        event Action OnShutdown;
        event LogoutDelegate OnLogout;
        event Action<ReadyParams> OnReady;
        event Action OnWipeData;
        event Action<AppSettings> OnSettingsUpdated;
        event Action<string> OnEncodedMimeUrlInvoked;
        event Action<string> OnLocaleInvoked;
        event Action OnReinitializeConnections;
        event Action OnConfirmVersionUpdateInvoked;
        event Action OnCleanUpState;
        event Action<string> OnAppTriggered;
        event Action OnAppCanceled;

        AppSettings AppSettings { get; set; }

        ClientType ClientType { get; }

        bool ShouldNotifyConsumer { get; set; }

        string DisplayName { set; }

        string StatusMessage { set; }

        string IdentityProviderName { set; }

        /// <summary>
        /// The CA fingerprint given on the command line, for the first controller-URL step only.
        /// </summary>
        string OneTimeCaFingerprint { get; set; }

        bool DeviceRingfence { set; }

        List<RingfenceRuleContract> RingfenceRules { set; }

        List<LiveEntitlementsInfo> EntitlementTokens { get; set; }

        LiveTunServiceContract TunServiceSettings { set; }

        List<Site> Sites { set; }

        /// <summary>
        /// The apps the gateways sent, by id, as the client stores them.
        /// </summary>
        Dictionary<string, ClientApp> Apps { set; }

        ConnectionStatus ConnectionStatus { set; }

        bool HasPendingVersionUpdate { set; }

        /// <summary>
        /// Clears the interface state of a session: pending actions, sites, apps and status message.
        /// Nothing is sent; SendCurrentState does that.
        /// </summary>
        void CleanUp();

        void SendCurrentState();

        /// <summary>
        /// Adds the action to the pending ones, or keeps its place when it is pending already.
        /// </summary>
        void RequestNewInput(IAction action);

        /// <summary>
        /// A silent removal does not tell the interfaces.
        /// </summary>
        void RemoveRequest(IAction action, bool silent);
    }
}
