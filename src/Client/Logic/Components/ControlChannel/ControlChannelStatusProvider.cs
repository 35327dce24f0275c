/*
 * Adjusts the gateway logic in response to site connectivity and control-channel closure. The
 * constructor subscribes to site-status and channel-closed events, and Dispose removes them. Site
 * events for other site ids are ignored. A lost site forces a gateway reconnect, and a recovered
 * one sets the timeout behavior to Inactive. On channel close, the reason chooses which
 * adjustments apply.
 */
using System;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelStatusProvider : IDisposable
    {
        private readonly IGatewayLogic _gatewayLogic;
        private readonly IControlChannelEvents _controlChannelEvents;
        private readonly string _siteId;
        private readonly string _gatewayId;
        private readonly ISiteStatusProvider _siteStatusProvider;
        /// <summary>
        /// Amount passed to AddTimeoutBuffer when the channel closes with an internal server error
        /// or an undefined reason.
        /// </summary>
        private const int TimeoutOnError = 30;

        public ControlChannelStatusProvider(string siteId, string gatewayId, IGatewayLogic gatewayLogic, IControlChannelEvents controlChannelEvents, ISiteStatusProvider siteStatusProvider)
        {
            _siteId = siteId;
            _gatewayId = gatewayId;
            _gatewayLogic = gatewayLogic;
            _controlChannelEvents = controlChannelEvents;
            _siteStatusProvider = siteStatusProvider;

            _siteStatusProvider.OnVpndDisconnected += HandleSiteDisconnected;
            _siteStatusProvider.OnVpndConnected += HandleSiteConnected;
            controlChannelEvents.OnControlChannelClosed += HandleControlChannelDisconnected;
        }

        public void Dispose()
        {
            _siteStatusProvider.OnVpndDisconnected -= HandleSiteDisconnected;
            _siteStatusProvider.OnVpndConnected -= HandleSiteConnected;
            _controlChannelEvents.OnControlChannelClosed -= HandleControlChannelDisconnected;
        }

        private void HandleSiteDisconnected(string siteId)
        {
            if (_siteId != siteId)
            {
                return;
            }

            Log.Info($"Site connection lost on '{siteId}'.");
            _gatewayLogic.ForceReconnect();
        }

        private void HandleSiteConnected(string siteId)
        {
            if (_siteId == siteId)
            {
                Log.Info($"Site connection recovered on '{siteId}'.");
                _gatewayLogic.ChangeTimeoutBehavior(Timeout.Behavior.Inactive);
            }
        }

        /// <summary>
        /// The checks are independent rather than else-if, so one reason can trigger several
        /// actions. InternalServerError adds the buffer and records the site, ApiIncompatible
        /// forces never-timeout and records the site, Undefined only adds the buffer, and any other
        /// reason changes nothing.
        /// </summary>
        private void HandleControlChannelDisconnected(DisconnectReason reason)
        {
            if (reason == DisconnectReason.InternalServerError || reason == DisconnectReason.Undefined)
            {
                _gatewayLogic.AddTimeoutBuffer(TimeoutOnError);
            }

            if (reason == DisconnectReason.ApiIncompatible)
            {
                _gatewayLogic.ChangeTimeoutBehavior(Timeout.Behavior.ForceNeverTimeout);
            }

            if (reason == DisconnectReason.ApiIncompatible || reason == DisconnectReason.InternalServerError)
            {
                // Records this site and gateway pair with the site status provider; the factory
                // supplies the site name and gateway name for these.
                _siteStatusProvider.AddDisconnectedSites(new DisconnectedGateway(_siteId, _gatewayId));
            }
        }
    }
}
