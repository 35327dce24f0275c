using System;
using System.Collections.Generic;
using Shared.Client.App;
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
        event Action OnPendingUpdateChanged;

        List<Site> Sites { get; }

        AppSettings AppSettings { get; }

        string IdentityProviderName { get; }

        string DisplayName { get; }

        ConnectionStatus ConnectionStatus { get; }

        string StatusMessage { get; }

        List<RingfenceRuleContract> RingfenceRules { get; }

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
    }
}
