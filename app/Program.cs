// The start program: runs the client core as the headless service (ServiceApp) or without a UI
// (HeadlessApp) until Ctrl-C, SIGTERM or an interface's shutdown.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Shared.Base.Stream;
using Shared.Client.App;
using Shared.Client.App.Connection;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.Factories;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Ui;
using Shared.Cryptography;
using Shared.Debug;
using Shared.FIDO2;
using Shared.Openssl.Server;
using Shared.Proxy;
using Shared.Service;
using Shared.Utility.Thread;

namespace ClientStart
{
    /// <summary>
    /// dotnet run --project app -- service|headless [--service-port N] [--ui-port N] [--settings DIR]
    /// [--log LEVEL]. Both listen on 127.0.0.1 only: "service" serves the headless configuration
    /// API (newline-delimited JSON-RPC) on the service port and answers the sign-in from the
    /// stored configuration; both serve user interfaces on the UI port.
    /// </summary>
    internal static class Program
    {
        private const int DefaultServicePort = 47310;
        private const int DefaultUiPort = 47311;

        /// <summary>
        /// The shortest HeadlessApp: its constructor is protected.
        /// </summary>
        private class Headless : HeadlessApp
        {
            public Headless(LogicFactory logicFactory) : base(logicFactory)
            {
            }
        }

        private static int Main(string[] args)
        {
            var servicePort = DefaultServicePort;
            var uiPort = DefaultUiPort;
            var settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "sdp-client");
            var mode = args.Length > 0 ? args[0] : null;
            var valid = mode == "service" || mode == "headless";
            for (var i = 1; valid && i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                valid = value != null && (args[i] == "--settings" || (args[i] == "--service-port" && int.TryParse(value, out servicePort)) ||
                                          (args[i] == "--ui-port" && int.TryParse(value, out uiPort)) ||
                                          (args[i] == "--log" && Enum.TryParse(value, true, out LogLevel _)));
                settingsFolder = args[i] == "--settings" ? value : settingsFolder;
                Log.Level = args[i] == "--log" && valid ? Enum.Parse<LogLevel>(value, true) : Log.Level;
            }

            if (!valid)
            {
                Console.Error.WriteLine("usage: app service|headless [--service-port N] [--ui-port N] [--settings DIR] [--log LEVEL]");
                return 2;
            }

            var isService = mode == "service";
            var settingsFolderFactory = new SettingsFolderFactory(settingsFolder);
            var actionCenter = new ActionCenter(isService ? ClientType.Service : ClientType.Headless);
            using (var fido2 = new SoftwareFido2Authenticator())
            using (var stopped = new ManualResetEventSlim(false))
            {
                var logicFactory = new LogicFactory(settingsFolderFactory.CreateAppConfiguration(isService, new NullPlatformTools()), actionCenter,
                    new NullSystemInformationProvider(), new LinkOnlyVersionUpdateLogic(actionCenter), new ShellAppLauncher(), fido2,
                    new ProxyTunDevice(), false);
                var liveAppHandler = new LiveAppHandler(actionCenter, false);
                var uiListener = new TcpSocketListener(uiPort, "UI", false);
                uiListener.OnConnectionOpen += communication =>
                    // The ready handshake blocks, so each interface is taken on its own thread.
                    LongThread.Run(() => liveAppHandler.CreateLiveApp(new TextLineStreamToMessageCommunication(communication)), "UI connection");

                Action<PosixSignalContext> stop = context =>
                {
                    context.Cancel = true;
                    stopped.Set();
                };
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stop))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop))
                {
                    uiListener.Start();
                    Log.Info($"Settings in '{settingsFolder}'; interfaces on 127.0.0.1:{uiPort}.");
                    if (isService)
                    {
                        var configuratorManager = settingsFolderFactory.CreateConfiguratorManager(new CertificateManager("sdp-client"));
                        var app = new ServiceApp(actionCenter, new TcpServiceServerCommunicationFactory(servicePort), configuratorManager, logicFactory);
                        // An interface's shutdown ends the business logic; the service then stops as on a signal.
                        actionCenter.OnShutdown += stopped.Set;
                        app.StartService();
                        Log.Info($"Headless configuration API on 127.0.0.1:{servicePort}.");
                        stopped.Wait();
                        app.Stopping();
                        app.Dispose();
                    }
                    else
                    {
                        var app = new Headless(logicFactory);
                        // A stop ends the business logic the way an interface's shutdown does.
                        LongThread.Run(() =>
                        {
                            stopped.Wait();
                            actionCenter.Shutdown();
                        }, "stop");
                        app.RunUntilExit();
                        stopped.Set();
                        app.Dispose();
                    }
                }

                uiListener.Dispose();
                liveAppHandler.Dispose();
            }

            return 0;
        }
    }
}
