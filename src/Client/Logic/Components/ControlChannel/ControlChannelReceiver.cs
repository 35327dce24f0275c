/*
 * Connects control-channel events to local consumers. The constructor subscribes one handler per
 * event, and Dispose removes the same handlers. Display-message, OTP, reason and password remedies
 * are logged and passed unchanged to the remedy consumer. Token revocation and renewal push the
 * received token id and time left into the token provider. A session-removed event instead
 * re-submits the provider's current claims token id with zero time left.
 */
using System;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelReceiver : IDisposable
    {
        /// <summary>
        /// Caller-supplied label that appears in each handler's log line and nowhere else; the
        /// factory passes the gateway name.
        /// </summary>
        private readonly string _debugString;
        /// <summary>
        /// Kept so that Dispose unsubscribes from the same source the constructor subscribed to.
        /// </summary>
        private readonly IControlChannelRemedyEvents _controlChannelRemedyEvents;
        private readonly IRemedyConsumer _remedyConsumer;
        private readonly ITokenProvider _tokenProvider;

        public ControlChannelReceiver(string debugString, IControlChannelRemedyEvents controlChannelRemedyEvents, IRemedyConsumer remedyConsumer, ITokenProvider tokenProvider)
        {
            _debugString = debugString;
            _controlChannelRemedyEvents = controlChannelRemedyEvents;
            _remedyConsumer = remedyConsumer;
            _tokenProvider = tokenProvider;

            // The handlers are live from construction on. Until Dispose runs, the event source
            // holds delegates to this instance and keeps it reachable.
            AddControlChannelEvents(controlChannelRemedyEvents);
        }

        public void Dispose()
        {
            // This must run before the receiver is abandoned; otherwise remedies keep reaching the
            // consumer through the still-subscribed handlers.
            RemoveControlChannelEvents(_controlChannelRemedyEvents);
        }

        private void AddControlChannelEvents(IControlChannelRemedyEvents channelEvent)
        {
            channelEvent.OnDisplayMessage += HandleDisplayMessage;
            channelEvent.OnOtpAuth += HandleOtp;
            channelEvent.OnReason += HandleReason;
            channelEvent.OnEnterPassword += HandleEnterPassword;
            channelEvent.OnTokenRevocation += HandleTokenRevocation;
            channelEvent.OnTokenRenewal += HandleTokenRenewal;
            channelEvent.OnSessionRemoved += HandleSessionRemoved;
        }

        private void RemoveControlChannelEvents(IControlChannelRemedyEvents channelEvent)
        {
            channelEvent.OnDisplayMessage -= HandleDisplayMessage;
            channelEvent.OnOtpAuth -= HandleOtp;
            channelEvent.OnReason -= HandleReason;
            channelEvent.OnEnterPassword -= HandleEnterPassword;
            channelEvent.OnTokenRevocation -= HandleTokenRevocation;
            channelEvent.OnTokenRenewal -= HandleTokenRenewal;
            channelEvent.OnSessionRemoved -= HandleSessionRemoved;
        }

        /// <summary>
        /// The four remedy handlers differ only in their log text, and each passes the received
        /// object unchanged to the same consumer.
        /// </summary>
        private void HandleDisplayMessage(RemedyDisplayMessage displayMessage)
        {
            Log.Info($"Display Message remedy action is received by '{_debugString}'. {displayMessage}");
            _remedyConsumer.Consume(displayMessage);
        }

        private void HandleOtp(RemedyOtp otp)
        {
            Log.Info($"OTP remedy action is received by '{_debugString}'. {otp}");
            _remedyConsumer.Consume(otp);
        }

        private void HandleReason(RemedyReason reason)
        {
            Log.Info($"Reason remedy action is received by '{_debugString}'. {reason}");
            _remedyConsumer.Consume(reason);
        }

        private void HandleEnterPassword(RemedyEnterPassword enterPassword)
        {
            Log.Info($"Password remedy action is received by '{_debugString}'. {enterPassword}");
            _remedyConsumer.Consume(enterPassword);
        }

        private void HandleTokenRevocation(TokenRevocation tokenRevocation)
        {
            Log.Info($"Token revocation for [{tokenRevocation.TokenId}] is received by '{_debugString}'. Will update the token.");
            // Revocation and renewal reach the provider through the same call with the same two
            // arguments, so the provider cannot tell them apart from this call.
            _tokenProvider.UpdateTokenId(tokenRevocation.TokenId, tokenRevocation.TimeLeft);
        }

        private void HandleTokenRenewal(TokenRenewal tokenRenewal)
        {
            Log.Info($"Token renewal for [{tokenRenewal.TokenId}] is received by '{_debugString}'. Will update the token.");
            _tokenProvider.UpdateTokenId(tokenRenewal.TokenId, tokenRenewal.TimeLeft);
        }

        private void HandleSessionRemoved(SessionRemoved reason)
        {
            // This reads the provider's current claims token id rather than anything from the
            // event, so the payload's Raw value plays no part here.
            var claimsTokenId = _tokenProvider.ClaimsToken.Info.TokenId;
            Log.Info($"Session removed for [{claimsTokenId}] is received by '{_debugString}'. Will update the token if not logging out.");
            // Time left is fixed at 0 here, whereas revocation and renewal pass the value their
            // event carried.
            _tokenProvider.UpdateTokenId(claimsTokenId, 0);
        }
    }
}
