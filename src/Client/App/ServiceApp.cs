/*
 * Hosts the client logic as a system service. The constructor builds a UI handler and a listener
 * whose headless connections parse configuration and hand off to that same handler. StartService
 * logs unhandled exceptions as fatal, starts the listener, then starts the business logic, and
 * optionally blocks on its thread. Stopping disposes the UI handler, shuts the logic down and
 * waits for its thread. Dispose stops the listener before the base disposal.
 */
using System;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.Ui;
using Shared.Debug;
using Shared.Service;
using Shared.Service.Configurator;
using Shared.Service.Headless;
using Shared.Service.Interfaces;
using Log = Shared.Debug.Log;

namespace Shared.Client.App
{
    public class ServiceApp : ApplicationContext, ISystemService
    {
        private readonly ServiceListener _serviceListener;
        private readonly ServiceUiHandler _serviceUiHandler;

        public ServiceApp(ActionCenter actionCenter,
            IServiceServerCommunicationFactory communicationServerFactory,
            IConfiguratorManager configurationManager,
            LogicFactory logicFactory) : base(logicFactory, false)
        {
            _serviceUiHandler = new ServiceUiHandler(actionCenter, configurationManager);
            _serviceListener = new ServiceListener(communicationServerFactory,
                new HeadlessConnectionFactory(new ConfigureParser(configurationManager), _serviceUiHandler));
        }

        public void Stopping()
        {
            _serviceUiHandler.Dispose();
            ShutdownBusinessLogic();
            WaitForBusinessLogicThread();
        }

        public override void Dispose()
        {
            _serviceListener.Dispose();
            base.Dispose();
        }

        public void StartService(bool blocking = false)
        {
            // Each StartService call adds one more handler, so calling it twice logs each
            // unhandled exception twice.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                var e = (Exception) args.ExceptionObject;
                Log.Fatal($"[App: Unhandled exception '{e}']");
            };
            // The listener starts before the business logic, so connections can arrive while the
            // logic is still starting.
            _serviceListener.Start();
            StartBusinessLogic();
            if (blocking)
            {
                WaitForBusinessLogicThread();
            }
        }
    }
}
