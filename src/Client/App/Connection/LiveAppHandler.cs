/*
 * Accepts incoming UI connections, runs a blocking ready handshake on each, and tracks the
 * resulting live apps until they disconnect. A connection is flagged as main only when limited RPC
 * is off and no other main connection is held. The flag is claimed under the list lock before the
 * handshake, and it is given back if the handshake throws an IOException or when the main
 * connection disconnects. Each accepted app gets a long-running worker thread that waits for
 * disconnect, then removes and disposes the app under the same lock. If that app was main and
 * quitOnConnectionLost is set, the worker shuts the service down first. Data contracts for
 * entitlement info sit alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.Interfaces;
using Shared.Client.App.Connection.LiveAppCreation;
using Shared.Client.App.Connection.ReadyCommunication;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Debug;
using Shared.Utility.Thread;

namespace Shared.Client.App.Connection
{
    public class LiveAppHandler
    {
        private readonly LiveAppFactory _liveAppFactory;
        private readonly IActionCenterConsumer _actionCenter;
        /// <summary>
        /// The list is also the lock object that guards _mainConnectionAvailable, so claiming and
        /// releasing the main flag never interleave with adding or removing apps.
        /// </summary>
        private readonly List<ILiveApp> _connections = new List<ILiveApp>();
        private readonly bool _quitOnConnectionLost;
        private readonly bool _useLimitedRpc;
        /// <summary>
        /// True while no connection holds the main role; only read and written inside lock
        /// (_connections).
        /// </summary>
        private bool _mainConnectionAvailable = true;

        public LiveAppHandler(IActionCenterConsumer actionCenter, bool quitOnConnectionLost,
            bool useLimitedRpc = false)
        {
            _actionCenter = actionCenter;
            _quitOnConnectionLost = quitOnConnectionLost;
            _useLimitedRpc = useLimitedRpc;
            _liveAppFactory = new LiveAppFactory(actionCenter, useLimitedRpc);
        }

        /// <summary>
        /// Dispose(false) leaves every tracked connection running; only Dispose(true) or Dispose()
        /// tears them down.
        /// </summary>
        public void Dispose(bool killConnections)
        {
            if (killConnections)
            {
                KillConnections();
            }
        }

        /// <summary>
        /// Disposes each tracked app and empties the list under the lock, so no worker teardown can
        /// modify the list during the loop.
        /// </summary>
        private void KillConnections()
        {
            lock (_connections)
            {
                foreach (var connection in _connections)
                {
                    connection.Dispose();
                }

                _connections.Clear();
            }
        }

        public void Dispose()
        {
            KillConnections();
        }

        /// <summary>
        /// Returns the started app as an IDisposable, or null when the handshake fails with an
        /// IOException; any other exception from the handshake propagates to the caller.
        /// </summary>
        public IDisposable CreateLiveApp(ITextMessageCommunication communication)
        {
            bool mainConnection;
            lock (_connections)
            {
                // Example: with limited RPC off, the first caller gets true and clears the flag,
                // so a second caller gets false until the first disconnects; with limited RPC on,
                // every connection gets false.
                mainConnection = _mainConnectionAvailable && !_useLimitedRpc;
                if (mainConnection) _mainConnectionAvailable = false;
            }

            Log.Debug($"New incoming connection is main? '{mainConnection}'");
            ILiveApp app;
            try
            {
                app = ReceiveReady(_liveAppFactory, communication, mainConnection);
            }
            catch (IOException)
            {
                // Released so a later connection can still become main.
                lock (_connections)
                {
                    if (mainConnection) _mainConnectionAvailable = true;
                }

                return null;
            }

            StartLiveAppConnection(app);
            return app;
        }

        /// <summary>
        /// Wraps the handshake so every failure is logged once and then rethrown unchanged, letting
        /// CreateLiveApp decide which exception types to recover from.
        /// </summary>
        private static ILiveApp ReceiveReady(LiveAppFactory appFactory, ITextMessageCommunication communication,
            bool isReallyMainConnection)
        {
            var communicator = new LiveAppCreationCommunication(appFactory, communication, isReallyMainConnection);
            try
            {
                // Blocks the calling thread until the ready handshake completes; a failed task
                // rethrows its own IOException.
                return communicator.CreateReadyTask().GetAwaiter().GetResult();
            }
            catch (System.Exception e)
            {
                Log.Warn($"Failed to receive ready signal '{e.Message}'");
                throw;
            }
        }

        /// <summary>
        /// The app is added before its worker starts, so the worker's Remove in TearDownLiveApp
        /// always finds it.
        /// </summary>
        private void StartLiveAppConnection(ILiveApp liveApp)
        {
            lock (_connections)
            {
                _connections.Add(liveApp);
            }

            StartConnectionWorker(liveApp);
            Log.Info("UI has connected to service.");
        }

        private void StartConnectionWorker(ILiveApp liveApp)
        {
            // Ready is called on the accepting thread before the worker begins blocking on
            // WaitDisconnect.
            liveApp.Ready();
            LongThread.Run(() =>
            {
                Log.Debug("UI connection has started");
                liveApp.WaitDisconnect();
                Log.Info("UI connection has disconnected.");

                // Teardown runs under the lock because it edits the list and may set the main flag
                // back to true.
                lock (_connections)
                {
                    TearDownLiveApp(liveApp);
                }
            }, "Live App Connection");
        }

        private void TearDownLiveApp(ILiveApp liveApp)
        {
            _connections.Remove(liveApp);
            // A non-main connection is disposed, so it stops hearing state changes, but never
            // shuts the service down.
            if (!liveApp.IsMainConnection)
            {
                liveApp.Dispose();
                return;
            }

            Log.Debug("Removing main connection");
            // Setting the flag back lets the next incoming connection become main.
            _mainConnectionAvailable = true;
            if (_quitOnConnectionLost)
            {
                Log.Info("Shutting down the service because the UI connection is lost.");
                // Shutdown is called before Dispose, while the app is still usable.
                liveApp.Shutdown();
            }

            liveApp.Dispose();
        }
    }

    /// <summary>
    /// The DataMember names fix the camel-case names used on the wire, independent of the C#
    /// property names.
    /// </summary>
    [DataContract]
    public class LiveEntitlementsInfo
    {
        [DataMember(Name = "siteName")] public string SiteName { get; set; }

        [DataMember(Name = "connectedGateway")]
        public string ConnectedGateway { get; set; }

        [DataMember(Name = "entitlements")] public List<LiveEntitlementEntryContract> Entitlements { get; set; }
    }

    [DataContract]
    public class LiveEntitlementEntryContract
    {
        [DataMember(Name = "displayName")] public string DisplayName { get; set; }

        [DataMember(Name = "actions")] public List<LiveEntitlementActionContract> Actions { get; set; }

        [DataMember(Name = "conditions")] public List<string> Conditions { get; set; }

        [DataMember(Name = "appShortcut")] public AppShortcutContract AppShortcut { get; set; }
    }
}
