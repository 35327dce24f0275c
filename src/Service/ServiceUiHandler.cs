/*
 * Answers ActionCenter login actions automatically for a headless service. Display-name requests
 * get a fixed name, and actions without errors are answered from the configuration manager. An
 * action with errors records them, blocks on the shared timeout, then submits. SetConfigRenewed
 * cancels that wait and hides the old errors. Any connection status other than NotConnected clears
 * errors, clears the new-config flag and resets the timeout. The handler also turns ActionCenter's
 * status into text for status requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.App.Interfaces;
using Shared.Base.Types;
using Shared.Debug;
using Shared.Service.Exceptions;
using Shared.Service.Interfaces;


namespace Shared.Service
{
    public class ServiceUiHandler : IServiceConfigHandler, IDisposable
    {
        private readonly ActionCenter _actionCenter;
        private readonly IConfiguratorManager _configurationManager;
        private const string HeadlessDisplayName = "HeadlessUser";

        /// <summary>
        /// Shared blocking wait. HandleLoginAction blocks in Timeout, and Cancel from
        /// SetConfigRenewed or Dispose ends the wait early, which surfaces there as
        /// OperationCanceledException.
        /// </summary>
        private readonly BlockingTimeout _timeout = new BlockingTimeout(16 * 1000);

        private List<string> _lastErrors;
        /// <summary>
        /// Set when a configuration is stored, and cleared on a status change other than
        /// NotConnected or just before an error wait. While it is set, GetLastErrors returns null
        /// and a NotConnected status reads as waiting for the new config.
        /// </summary>
        private bool _newConfigReceived;

        /// <summary>
        /// Set only by Dispose. It makes HandleLoginAction return without submitting.
        /// </summary>
        private bool _stopRunning;

        public ServiceUiHandler(ActionCenter actionCenter, IConfiguratorManager configurationManager)
        {
            _actionCenter = actionCenter;
            _configurationManager = configurationManager;

            // Register for notifications about actions/connection updates.
            _actionCenter.OnPendingConsumerActionsUpdated += ConsumerActionsUpdated;
            _actionCenter.OnConnectionStatus += ConnectionStatusUpdated;
        }


        public void Dispose()
        {
            // The flag is set before Cancel, so a handler woken by the cancel sees it and returns
            // instead of submitting.
            _stopRunning = true;
            _timeout.Cancel();
            _actionCenter.OnPendingConsumerActionsUpdated -= ConsumerActionsUpdated;
            _actionCenter.OnConnectionStatus -= ConnectionStatusUpdated;
        }

        // This method is called when a new configuration is stored.
        public void SetConfigRenewed()
        {
            Log.Info($"New config received.");
            _newConfigReceived = true;
            // Wakes a handler blocked in Timeout, so the pending login action is submitted at once
            // instead of waiting out the full timeout.
            _timeout.Cancel();
        }

        public void Reload()
        {
            Log.Info("Reloading configuration.");

            // The configuration manager reloads before the new-config flag is set, so status and
            // errors reflect a configuration that is already loaded.
            _configurationManager.ReloadConfiguration();
            SetConfigRenewed();
        }

        public string GetConnectionStatus()
        {
            var status = _actionCenter.ConnectionStatus;
            var connectionStatusString = GetConnectionStatusString(_actionCenter.ConnectionStatus);
            // If there is no gateways connected, but login is in progress, the status should reflect this.
            if (status == ConnectionStatus.NotConnected)
            {
                // Example: with NotConnected and the flag false this returns "Signing in"; with
                // the flag true it returns the waiting text. Other statuses fall through to
                // GetConnectionStatusString.
                if (!_newConfigReceived)
                    return "Signing in";

                return "Waiting to apply new config";
            }
            return connectionStatusString;
        }

        private static string GetConnectionStatusString(ConnectionStatus status)
        {
            switch (status)
            {
                case ConnectionStatus.PartiallyConnected:
                    return "Connected to some gateways but not all.";
                case ConnectionStatus.NoneConnected:
                    return "Connected to 0 gateways.";
                default:
                    // Statuses other than these two are reported by their enum name.
                    return status.ToString();
            }
        }

        public void RequestLogout()
        {
            // No logout is requested while already not connected or disconnecting, which keeps a
            // logout from being issued twice.
            if (_actionCenter.ConnectionStatus == ConnectionStatus.NotConnected ||
                _actionCenter.ConnectionStatus == ConnectionStatus.Disconnecting)
            {
                return;
            }

            _actionCenter.Logout(null, false);
        }

        public List<string> GetLastErrors()
        {
            // Errors recorded before a new configuration arrived belong to the old one, so none
            // are reported until the next status reset or error wait.
            if (_newConfigReceived)
                return null;

            return _lastErrors;
        }

        // This method is invoked when the pending consumer actions are updated.
        private void ConsumerActionsUpdated()
        {
            var actions = _actionCenter.GetPendingConsumerActions();
            if (actions == null || actions.Count == 0)
                return;

            // Only the first pending action is examined, and it is handled only if it is a login
            // action.
            var action = actions.First();
            if (action is ILoginAction loginAction)
                HandleLoginAction(loginAction);
        }

        // This method is invoked when the ActionCenter reports a new connection status.
        private void ConnectionStatusUpdated(ConnectionStatus status)
        {
            // NotConnected is ignored so that errors and the new-config flag survive a sign-in in
            // progress. Every other status resets them.
            if (status == ConnectionStatus.NotConnected)
                return;

            Log.Debug("Reset");
            _lastErrors = null;
            _newConfigReceived = false;
            _timeout.Reset();
        }

        // Here we decide what to do with each login action.
        private void HandleLoginAction(ILoginAction loginAction)
        {
            // Actions already authenticating are left alone, and nothing is answered after
            // Dispose.
            if (loginAction.Authenticating || _stopRunning)
            {
                Log.Debug("Nothing to do");
                return;
            }

            if (loginAction is SetDisplayNameAction setDisplayNameAction)
            {
                setDisplayNameAction.DisplayName = HeadlessDisplayName;
                setDisplayNameAction.Submit();
                return;
            }

            var errors = GetErrors(loginAction);
            // A null list from GetErrors counts as no errors.
            var reportError = errors != null && errors.Count > 0;

            // Try respond to service request before reporting errors.
            try
            {
                // The service response is tried only when there are no errors. A
                // ProviderNotSupportedException thrown from it becomes a single error and falls
                // through to the reporting path below.
                if (!reportError)
                {
                    loginAction.ServiceResponse(_configurationManager);
                    return;
                }
            }
            catch (ProviderNotSupportedException e)
            {
                Log.Warn(e.Message);
                errors = new List<string> { e.Message };
            }

            _lastErrors = errors; 

            try
            {
                // Clearing the flag makes the errors just stored visible through GetLastErrors
                // during the wait. A SetConfigRenewed during the wait sets the flag again and
                // cancels.
                _newConfigReceived = false;
                _timeout.Timeout();
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Timeout was cancelled");
                if (_stopRunning)
                    return;
            }

            // Reached when the wait runs out or is cancelled by a new configuration; only a cancel
            // caused by Dispose returns before this.
            loginAction.SubmitWithLinks(true, false, false);
        }

        private static List<string> GetErrors(ILoginAction loginAction)
        {
            // Certificate trust failures are reported with a fixed message.
            if (loginAction is TrustCertificateAction)
            {
                return new List<string> { "Missing trusted CA certificate" };
            }
            
            var errors = loginAction.GetErrorMessages();
            // Keeps only the entries that pass ErrorMessage.HasError. A null list from
            // GetErrorMessages yields null.
            return errors?.Where(ErrorMessage.HasError).Select(error => error.Message).ToList();
        }
    }
}
