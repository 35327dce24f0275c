/*
 * Runs the remedy steps for one app at a time before launching it. HandleAppPressed replaces any
 * current AppInteraction with a new one for the pressed app and shows its first pending action.
 * The UI reports a finished action through UserActionFinished, which only sets a flag; the next
 * SynchronizeInteractions call then advances one step. When no actions remain, the app is launched
 * unless InteractionBlocked says otherwise, and the interaction is disposed. For example, an app
 * with two active remedies shows the second remedy on the first synchronize and launches during
 * the second.
 */
using Shared.Client.Logic.Components.ClientApps.Interaction.Exceptions;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Store;
using Shared.Client.Logic.Exceptions;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ClientApps.Interaction
{
    /// <summary>
    /// Handles a single interaction with a chosen app. Performs all steps of the interaction in order
    /// before lauching the app. It can only handle one app launch at the time and needs to be disposed
    /// before another app can be launched
    /// </summary>
    public class AppInteractionHandler : IUserActionEndListener
    {
        private readonly ClientAppStore _clientAppStore;
        private readonly IUserActionInteractionProvider _userActionInteractionProvider;
        private readonly IAppLauncher _appLauncher;
        private AppInteraction _existingAppInteraction;
        private bool _processNextInteraction;

        public AppInteractionHandler(ClientAppStore clientAppStore, IUserActionInteractionProvider userActionInteractionProvider, IAppLauncher appLauncher)
        {
            _clientAppStore = clientAppStore;
            _userActionInteractionProvider = userActionInteractionProvider;
            _appLauncher = appLauncher;
        }

        public void HandleAppPressed(string appId)
        {
            if (_existingAppInteraction != null)
            {
                // Pressing an app while another interaction is active discards the old interaction
                // first.
                DisposeAppInteraction(appId);
            }

            if (!_clientAppStore.StoredAppExists(appId))
            {
                // Thrown before any new interaction exists, so the caller sees the exception and
                // the handler is left with no interaction.
                throw new MissingIdException($"Could not retrieve stored client app with ID '{appId}'");
            }

            var clientAppStoreFetcher = new ClientAppStoreFetcher(appId, _clientAppStore);

            var app = clientAppStoreFetcher.GetClientApp();
            _existingAppInteraction = new AppInteraction(_userActionInteractionProvider, clientAppStoreFetcher, app.DisplayName);

            NextUserActionInteraction();
        }

        public void HandleAppCanceled()
        {
            _existingAppInteraction?.Dispose();
            _existingAppInteraction = null;
        }


        public void SynchronizeInteractions()
        {
            if (!_processNextInteraction)
            {
                return;
            }
            // Cleared before advancing, so each finished action moves the interaction forward
            // exactly one step.
            _processNextInteraction = false;

            NextUserActionInteraction();
        }

        private void NextUserActionInteraction()
        {
            if (_existingAppInteraction == null)
            {
                Log.Warn("AppShortcut is not available for interaction.");
                return;
            }

            try
            {
                if (_existingAppInteraction.InteractionsExists())
                {
                    _existingAppInteraction.PrepareNextInteraction(this);
                    // Returns without disposing, which keeps the interaction alive until the UI
                    // reports the action finished.
                    return;
                }

                AppInteractionFinished();
            }
            catch (MissingIdException e)
            {
                Log.Warn($"Failed to prepare user interaction on app with message '{e.Message}'");
            }

            // Reached after a MissingIdException or after AppInteractionFinished; in the second
            // case the interaction is already null, so this call does nothing.
            DisposeAppInteraction();
        }

        /*
         * Callback from the UI
         */
        public void UserActionFinished()
        {
            _processNextInteraction = true;
        }

        private void AppInteractionFinished()
        {

            // The URI is read before the block check so that either branch can log it.
            var appUri = _existingAppInteraction.GetAppUri();
            if (!_existingAppInteraction.InteractionBlocked())
            {
                try
                {
                    // A launch failure of this type is logged and not rethrown, so the disposal
                    // below still runs.
                    _appLauncher.Launch(appUri);
                }
                catch (ErrorMessageException e)
                {
                    Log.Error($"App {appUri} crashed unexpectedly. {e.Message}");
                }
            }
            else
            {
                Log.Warn("AppShortcut URL was prevented from opening. " + appUri);
            }

            DisposeAppInteraction();
        }

        private void DisposeAppInteraction(string appId = null)
        {
            // Resets the pending flag so that a stale UserActionFinished cannot advance a newly
            // created interaction.
            _processNextInteraction = false;
            _existingAppInteraction?.Dispose();
            _existingAppInteraction = null;
        }
    }
}
