/*
 * JSON-RPC service for the legacy UI: each lowercase method is a call name the UI can invoke.
 * Every method except setLogLevel logs, then forwards to LiveLogic while holding a lock on that
 * LiveLogic instance, so these calls run one at a time. Several methods are tagged
 * AllowOnlyOnMainConnection.
 */
using System;
using Newtonsoft.Json.Linq;
using Shared.Communication.JsonRpc;
using Shared.Communication.SimpleSync;
using Shared.Debug;
using Log = Shared.Debug.Log;

namespace Shared.Client.App.Connection.LiveApps.Legacy
{
    public class LiveRpc : SimpleSyncRpc
    {
        private readonly LiveLogic _logic;

        public LiveRpc(LiveLogic logic)
        {
            _logic = logic;
        }

        public void ready()
        {
            Log.Debug("received ready");

            // This locks the LiveLogic object itself. LiveLogic's private lock is taken separately
            // inside GetStatus, CancelTask and FeedTask, and by event pushes, which never take
            // this one.
            lock (_logic)
            {
                _logic.Ready();
            }
        }

        public object getStatus()
        {
            Log.Debug("received getStatus");

            lock (_logic)
            {
                // Returns a model of the same shape as the pushed one, typed as object.
                return _logic.GetStatus();
            }
        }

        public void cancelTask(string id)
        {
            Log.Debug($"received cancelTask with id '{id}'");

            lock (_logic)
            {
                _logic.CancelTask(id);
            }
        }

        public void setTaskResult(string id, JContainer result)
        {
            Log.Debug($"received setTaskResult with id '{id}'");

            lock (_logic)
            {
                // Unknown ids throw from FeedTask, while conversion failures are logged there
                // instead.
                _logic.FeedTask(id, result);
            }
        }

        public void logout(object reason)
        {
            // Any non-string value, such as a number or null, becomes a null reason.
            var stringReason = reason as string;
            Log.Debug("received logout");

            lock (_logic)
            {
                _logic.Logout(stringReason);
            }
        }

        [AllowOnlyOnMainConnection]
        public void kamikaze()
        {
            Log.Debug("received kamikaze");

            lock (_logic)
            {
                // Kills the process, so nothing after this call runs.
                _logic.Kamikaze();
            }
        }

        [AllowOnlyOnMainConnection]
        public void shutdown()
        {
            Log.Info("Quit request received from UI.");

            lock (_logic)
            {
                _logic.Shutdown();
            }
        }

        [AllowOnlyOnMainConnection]
        public void disconnectSession()
        {
            Log.Debug("received disconnectSession");

            lock (_logic)
            {
                _logic.DisconnectSession();
            }
        }

        public void setAutoStart(bool autostart)
        {
            Log.Debug("autostart");

            lock (_logic)
            {
                _logic.SetAutoStart(autostart);
            }
        }  

        [AllowOnlyOnMainConnection]
        public void wipeData()
        {
            Log.Debug("received wipeData");

            lock (_logic)
            {
                _logic.WipeData();
            }
        }

        [AllowOnlyOnMainConnection]
        public void reinitializeConnections()
        {
            Log.Debug("Reinitialize connection");

            lock (_logic)
            {
                _logic.ReinitializeConnections();
            }
        }

        public void setLogLevel(string logLevel)
        {
            Log.Debug($"loglevel: '{logLevel}'");
            // Case is ignored, and a numeric string is accepted as the underlying value. An
            // unrecognised name leaves Log.Level unchanged.
            if (Enum.TryParse(logLevel, true, out LogLevel result))
            {
                Log.Level = result;
            }
        }

        [AllowOnlyOnMainConnection]
        public void setEncodedMimeUrl(string url)
        {
            Log.Debug($"received encoded mime url: '{url}'");

            lock (_logic)
            {
                _logic.SetEncodedMimeUrl(url);
            }
        }

        [AllowOnlyOnMainConnection]
        public void setLocale(string locale)
        {
            Log.Debug($"received locale: '{locale}'");

            lock (_logic)
            {
                _logic.SetLocale(locale);
            }
        }
        /// <summary>
        /// Unlike setLocale above, this method carries no AllowOnlyOnMainConnection tag.
        /// </summary>
        public void confirmVersionUpdate()
        {
            Log.Debug("confirmVersionUpdate");

            lock (_logic)
            {
                _logic.ConfirmVersionUpdate();
            }
        }
    }
}
