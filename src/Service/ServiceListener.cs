/*
 * Accepts connections and serves JSON-RPC on each one. Start creates the server and subscribes to
 * connection opens. Each opened communication is wrapped as line-based messages and given to a new
 * JsonRpcWorker that uses a freshly created service. Dispose only disposes the server.
 */
using System;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Service.Interfaces;

namespace Shared.Service
{
 
    public class ServiceListener : IDisposable
    {
        private readonly IServiceServerCommunicationFactory _communicationServerFactory;
        private readonly IJsonRpcServiceOnConnectionFactory _serviceFactory;
        private ICommunicationServer _communicationServer;

        public ServiceListener(IServiceServerCommunicationFactory communicationServerFactory, IJsonRpcServiceOnConnectionFactory serviceFactory) 
        {
            _communicationServerFactory = communicationServerFactory;
            _serviceFactory = serviceFactory;
        }

        public void Dispose()
        {
            // The null-conditional call covers Dispose being called before Start, when no server
            // exists yet.
            _communicationServer?.Dispose();
        }

        public void Start()
        {
            _communicationServer = _communicationServerFactory.Create(true);
            _communicationServer.OnConnectionOpen += OnConnectionOpen;
        }

        private void OnConnectionOpen(ICommunication communication)
        {
            // Each connection gets its own line-to-message wrapper and service instance, so no
            // per-connection RPC state is shared.
            var communicationTextLine = new TextLineStreamToMessageCommunication(communication);
            var jsonRpcWorker = new JsonRpcWorker(_serviceFactory.CreateService(), communicationTextLine, "pipeCommunication", true);
            jsonRpcWorker.Start();
        }
    }
}
