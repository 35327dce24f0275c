/*
 * Builds a control-channel client for one site and gateway and wires local listeners to it. The
 * build fetches the site's entitlement token and derives an SPA config from it, then opens a
 * text-message communication. That communication is wrapped in a JSON-RPC worker and client, the
 * receiver and status provider are attached, and only then is the worker started. HTTP failures
 * along this path become ControlChannelDisconnectedException with a reason, and CleanUp detaches
 * the most recently created listeners.
 */
using System;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.TunDriver;
using Shared.Client.Logic.Components.TunDriver.Interfaces;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Client.WireProcotol;
using Shared.Client.WireProcotol.ControlChannel.Request;
using Shared.Communication.JsonRpc;
using Shared.Debug;
using Shared.Http.Exceptions;

namespace Shared.Client.Logic.Components.ControlChannel.Factory
{
    public class ControlChannelFactory : IControlChannelFactory
    {
        public Uri ControlChannelUrl { get; }
        private readonly int _apiVersion;
        private readonly ITextMessageCommunicationFactory _communicationFactory;
        private readonly IRemedyConsumer _remedyConsumer;
        private readonly ISiteStatusProvider _statusProvider;
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly string _siteName;
        private readonly string _gatewayName;
        private readonly int _connectionTimeout;
        /// <summary>
        /// These are replaced on each call to CreateControlChannelClient, and CleanUp disposes only
        /// the instances stored here. Call CleanUp before building another client if the previous
        /// listeners should be detached.
        /// </summary>
        private ControlChannelReceiver _controlChannelReceiver;
        private ControlChannelStatusProvider _controlChannelStatusProvider;

        public ControlChannelFactory(int apiVersion, string siteName, string gatewayName, ITextMessageCommunicationFactory communicationFactory, IRemedyConsumer remedyConsumer, ISiteStatusProvider statusProvider, ITokenProvider tokenProvider, ICertificateProvider certificateProvider, int connectionTimeout, Uri controlChannelUrl)
        {
            _apiVersion = apiVersion;
            _communicationFactory = communicationFactory;
            _remedyConsumer = remedyConsumer;
            _statusProvider = statusProvider;
            _tokenProvider = tokenProvider;
            _siteName = siteName;
            _gatewayName = gatewayName;
            ControlChannelUrl = controlChannelUrl;
            _connectionTimeout = connectionTimeout;
            _certificateProvider = certificateProvider;
        }

        public IControlChannelClient CreateControlChannelClient(IGatewayLogic gatewayLogic)
        {
            Log.Debug($"controlChannelUrl '{ControlChannelUrl}'");

            var controlChannelRpcService = new ControlChannelClientRpcService();
            // Declared outside the try so the catch blocks can dispose whatever existed before the
            // failure; null means it was not yet created.
            ITextMessageCommunication communication = null;
            ControlChannelClient controlChannelClient = null;
            try
            {
                // The site's entitlement token yields the SPA config. Together with the CA
                // certificate, connection timeout and API version, that config shapes the
                // communication.
                var entitlementToken = _tokenProvider.GetEntitlementToken(_siteName);
                var spa = _certificateProvider.GetSpa(entitlementToken);
                communication = _communicationFactory.CreateTextMessageCommunication(_siteName, ControlChannelUrl, _certificateProvider.CaCertificate, spa, _connectionTimeout, _apiVersion);
                // The worker name is the URL host followed by " Control Channel", so host H gives
                // "H Control Channel".
                var jsonRpcWorker = new JsonRpcWorker(controlChannelRpcService, communication, ControlChannelUrl.Host + " Control Channel", true);
                controlChannelClient = new ControlChannelClient(jsonRpcWorker, controlChannelRpcService, _apiVersion);
                // The worker starts after the receiver and status provider subscribe, so a request
                // the gateway sends at once is handled.
                _controlChannelReceiver = new ControlChannelReceiver(_gatewayName, controlChannelClient, _remedyConsumer, _tokenProvider);
                // The client object serves as the remedy event source for the receiver and as the
                // channel-closed event source for the status provider.
                _controlChannelStatusProvider = new ControlChannelStatusProvider(_siteName, _gatewayName, gatewayLogic, controlChannelClient, _statusProvider);
                jsonRpcWorker.Start();
                return controlChannelClient;
            }
            catch (HttpNotAcceptableException e)
            {
                // A not-acceptable response maps to ApiIncompatible. Each mapping keeps the
                // original exception's message and passes the exception on as the inner exception.
                DisposeObjects(controlChannelClient, communication);
                throw new ControlChannelDisconnectedException(DisconnectReason.ApiIncompatible, e.Message, e);
            }
            catch (HttpException e) when (e is HttpInternalServerError || e is HttpBadGatewayException)
            {
                DisposeObjects(controlChannelClient, communication);
                throw new ControlChannelDisconnectedException(DisconnectReason.InternalServerError, e.Message, e);
            }
            catch (HttpException e)
            {
                DisposeObjects(controlChannelClient, communication);
                throw new ControlChannelDisconnectedException(DisconnectReason.General, e.Message, e);
            }
        }

        public void CleanUp()
        {
            // Ends the event subscriptions of the receiver and status provider; the client itself
            // is not disposed here.
            _controlChannelReceiver.Dispose();
            _controlChannelStatusProvider.Dispose();
        }

        /// <summary>
        /// Disposes the client if one was built and stops there. The communication is disposed
        /// directly only when the failure happened before the client existed.
        /// </summary>
        private void DisposeObjects(ControlChannelClient controlChannel, ITextMessageCommunication communication)
        {
            if (controlChannel != null)
            {
                controlChannel.Dispose();
                return;
            }

            if (communication != null)
            {
                communication.Dispose();
            }
        }
    }
}
