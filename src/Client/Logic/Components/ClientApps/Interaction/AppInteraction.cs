/*
 * Tracks one app launch as a series of remedy-based user actions. Each call to
 * PrepareNextInteraction takes the first active remedy not yet shown and turns it into a
 * consumable user action, shown full screen under the app's display name. It then records the
 * remedy's action identifier so that remedy is skipped afterwards. The app's current data is read
 * again from the store fetcher on every query. Once no actions remain, InteractionBlocked uses the
 * app's status and remedies to decide whether it may open.
 */
using System;
using System.Linq;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Remedies;
using Shared.Client.Logic.Components.ClientApps.Store;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Types;
using System.Collections.Generic;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps.Interaction
{
    /// <summary>
    /// Represent an interaction with an app that is active within the GC. 
    /// Interaction can consist of multiple user action requests that need to be
    /// fulfilled before gc lets an app open
    /// </summary>
    public class AppInteraction : IDisposable
    {
        private readonly IUserActionInteractionProvider _userActionInteractionProvider;
        private readonly ClientAppStoreFetcher _clientAppStoreFetcher;
        /// <summary>
        /// Keys are the action identifiers of remedies already shown; only the presence of a key is
        /// checked.
        /// </summary>
        private readonly Dictionary<string, bool> _usedRemedies;
        private readonly string _displayName;

        public AppInteraction(IUserActionInteractionProvider userActionInteractionProvider,
            ClientAppStoreFetcher clientAppStoreFetcher, string displayName)
        {
            _userActionInteractionProvider = userActionInteractionProvider;
            _clientAppStoreFetcher = clientAppStoreFetcher;
            _usedRemedies = new Dictionary<string, bool>();
            _displayName = displayName;
        }

        /// <summary>
        /// Removes whatever user interaction the provider currently shows.
        /// </summary>
        public void Dispose()
        {
            _userActionInteractionProvider.TryRemoveExisting();
        }

        public Uri GetAppUri()
        {
            return _clientAppStoreFetcher.GetClientApp().Data.Url;
        }

        public bool InteractionsExists()
        {
            return GetAvailableUserActions().Any();
        }

        public bool InteractionBlocked()
        {
            var clientApp = _clientAppStoreFetcher.GetClientApp();

            if (clientApp.Status == ClientAppStatus.Blocked)
            {
                return true;
            }

            // This check covers all remedies, active or not, so an inactive display-message remedy
            // still blocks the launch.
            if (clientApp.Status == ClientAppStatus.Remedy)
            {
                // Displaying a error message means we should block the app from being launched
                if (clientApp.Remedies.Any(remedy => RemedyType.GetRemedyType(remedy).IsDisplayMessage()))
                {
                    return true;
                }
            }

            return false;
        }

        public void PrepareNextInteraction(IUserActionEndListener userActionEndListener)
        {
            var remedies = GetAvailableUserActions();
            // First throws on an empty sequence, so callers must check InteractionsExists
            // beforehand, as the handler does.
            SetupUserActionAppInteraction(remedies.First(), userActionEndListener);
        }

        private void SetupUserActionAppInteraction(ClientAppRemedy clientAppRemedy, IUserActionEndListener userActionEndListener)
        {
            var userAction = RemedyCreation.CreateConsumable(clientAppRemedy);

            _userActionInteractionProvider.CreateUserInteraction(userAction, userActionEndListener, new ConsumableProperties
            {
                ShowFullscreen = true,
                DisplayName = _displayName
            });
            // Dictionary.Add throws on a duplicate key, but GetAvailableUserActions already leaves
            // out recorded identifiers.
            _usedRemedies.Add(clientAppRemedy.Params.ActionIdentifier, true);
        }

        private IEnumerable<ClientAppRemedy> GetAvailableUserActions()
        {
            return _clientAppStoreFetcher.GetClientApp().Remedies
                .Where(remedy => remedy.Active && !_usedRemedies.ContainsKey(remedy.Params.ActionIdentifier))
                .ToList();
        }
    }
}
