/*
 * Drives a client update through the action center: download first, then install.
 * TriggerVersionUpdate calls the OnTriggerUpdate hook and starts the FileDownloader. When the
 * download completes, VerifyInstaller decides whether the file is kept. A kept file sets the
 * pending flag in both the action center and the settings, and shows an informed action. User
 * input on that action calls ConfirmVersionUpdate, which marks the action confirmed and calls the
 * derived class's StartUpdating after a two-second one-shot timer. ShowError replaces the current
 * action with a new informed one that carries an error message.
 */
using System.IO;
using System.Timers;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public abstract class VersionUpdateLogic : IVersionUpdateLogic
    {
        private readonly IActionCenterProvider _actionCenter;
        private readonly FileDownloader _fileDownloader;

        private string _downloadUrl;

        /// <summary>
        /// A new timer is created by each ConfirmVersionUpdate call; ClearAction stops it.
        /// </summary>
        private Timer _countDownInstallTimer;

        /// <summary>
        /// The action currently shown for this update; ConfirmVersionUpdate needs it to have been
        /// set by a completed download or by ShowError.
        /// </summary>
        NewClientUpdateAction _action;

        protected readonly ISettingsManager SettingsManager;
        protected readonly string InstallerDownloadTempPath;

        protected VersionUpdateLogic(ISettingsManager settingsManager, IActionCenterProvider actionCenter, string installerDownloadTempPath) : this(settingsManager, actionCenter, installerDownloadTempPath, new FileDownloader(installerDownloadTempPath))
        {
        }

        /// <summary>
        /// Subscribes to the downloader's events here, so any downloader passed in reports back
        /// into this instance.
        /// </summary>
        protected VersionUpdateLogic(ISettingsManager settingsManager, IActionCenterProvider actionCenter, string installerDownloadTempPath, FileDownloader fileDownloader)
        {
            InstallerDownloadTempPath = installerDownloadTempPath;
            SettingsManager = settingsManager;
            _actionCenter = actionCenter;
            _fileDownloader = fileDownloader;

            _fileDownloader.OnDownloadCompleted += HandleOnDownloadCompleted;
            _fileDownloader.OnDownloadErrored += HandleOnDownloadErrored;
        }

        public bool TriggerVersionUpdate(string url)
        {
            OnTriggerUpdate(url);
            _fileDownloader.Download(url);
            // Kept only so that a download error can be logged together with its URL.
            _downloadUrl = url;
            return true;
        }

        private void RemoveOldActionIfExists()
        {
            if (_action is null)
            {
                return;
            }

            RemoveRequest(_action, true);
        }


        private void HandleOnDownloadCompleted(string filePath)
        {
            if (!VerifyInstaller(filePath))
            {
                Log.Warn("Installer was downloaded but not verified");
                // A failed verification deletes the file and shows nothing, leaving both pending
                // flags as they were.
                File.Delete(filePath);
                return;
            }
            OnDownloadComplete(filePath);
            _actionCenter.HasPendingVersionUpdate = true;
            SettingsManager.HasPendingVersionUpdate = true;

            NewClientUpdateAction action = new NewClientUpdateAction
            {
                UpdateState = "informed"
            };


            // The old action is removed silently before the new one is stored and requested.
            RemoveOldActionIfExists();
            _action = action;

            action.OnCancel += () =>
            {
                RemoveRequest(action, false);
            };
            action.OnUserInput += ConfirmVersionUpdate;
            RequestNewInput(action);
        }

        protected virtual bool OnTriggerUpdate(string url)
        {
            return true;
        }

        protected virtual void OnDownloadComplete(string filePath)
        {
        }

        /// <summary>
        /// Accepts every file by default; a derived class can override it to reject a download.
        /// </summary>
        protected virtual bool VerifyInstaller(string filePath)
        {
            return true;
        }

        private void HandleOnDownloadErrored(System.Exception exception)
        {
            Log.Error($"Client update download error: {_downloadUrl} , {exception}");
        }

        private void ClearAction()
        {
            if (_action != null)
            {
                RemoveRequest(_action, false);
            }
            _countDownInstallTimer?.Stop();
        }

        /// <summary>
        /// ClearAction removes the current action non-silently and stops a pending install
        /// countdown before the error-carrying action replaces it.
        /// </summary>
        private void InformVersionUpdate(ErrorMessage errorMessage = null)
        {
            ClearAction();
            NewClientUpdateAction action = new NewClientUpdateAction
            {
                UpdateState = "informed",
                ErrorMessage = errorMessage
            };

            RemoveOldActionIfExists();
            _action = action;

            action.OnCancel += () =>
            {
                RemoveRequest(action, false);
            };
            action.OnUserInput += ConfirmVersionUpdate;
            RequestNewInput(action);
        }

        public void ConfirmVersionUpdate()
        {

            // Reuses the existing action object: its state changes and it is requested again,
            // rather than a new action being created.
            _action.UpdateState = "confirmed";
            RequestNewInput(_action);

            // System.Timers raises Elapsed on a thread-pool thread, so StartUpdating runs once,
            // off the caller's thread, 2000 ms after confirmation, because AutoReset is false.
            _countDownInstallTimer = new Timer
            {
                Interval = 2000,
            };
            _countDownInstallTimer.Elapsed += (s, e) =>
            {
                StartUpdating();
            };
            _countDownInstallTimer.AutoReset = false;
            _countDownInstallTimer.Enabled = true;

        }

        public bool HasPendingVersionUpdate()
        {
            // Reads the flag from the settings manager; in this class only
            // HandleOnDownloadCompleted sets it.
            return SettingsManager.HasPendingVersionUpdate;
        }

        private void RequestNewInput(IAction action)
        {
            _actionCenter.RequestNewInput(action);
        }

        private void RemoveRequest(IAction action, bool silent = false)
        {
            _actionCenter.RemoveRequest(action, silent);
        }

        protected void ShowError(ErrorMessage errorMessage)
        {
            InformVersionUpdate(errorMessage);
        }

        public abstract bool StartUpdating();
    }
}
