/*
 * Turns incoming JSON-RPC calls into typed payloads and raises the matching event for each one.
 * Every method logs the call, builds its payload object and invokes its event only if the event
 * has subscribers. With no subscribers attached, a call is logged and then dropped. on_error only
 * logs and raises no event.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelClientRpcService : IJsonRpcService, IControlChannelRemedyEvents
    {
        public event DisplayMessageDelegate OnDisplayMessage;
        public event OtpAuthenticationDelegate OnOtpAuth;
        public event RenewPasswordDelegate OnEnterPassword;
        public event ReasonDelegate OnReason;
        public event TokenRenewalDelegate OnTokenRenewal;
        public event TokenRevocationDelegate OnTokenRevocation;
        public event SessionRemovedDelegate OnSessionRemoved;
        public event AppUpdateDelegate OnAppUpdate;

        public void on_display_message(string message, string actionIdentifier)
        {
            Log.Debug($"Display Message '{message}'");

            OnDisplayMessage?.Invoke(new RemedyDisplayMessage(message, actionIdentifier));
        }

        public void on_otp_authentication(string message, string claimSuffix, string providerId, string actionIdentifier, string displayName)
        {
            Log.Debug($"On Otp '{providerId}'");

            // providerId must be in GUID format, because new Guid throws FormatException
            // otherwise, before any event is raised.
            OnOtpAuth?.Invoke(new RemedyOtp(message, new RemedyProperties(claimSuffix, new Guid(providerId), displayName), actionIdentifier));
        }

        public void on_password_authentication(string message, string claimSuffix, string providerId, string actionIdentifier, string displayName)
        {
            Log.Debug($"On EnterPassword '{message}'");

            OnEnterPassword?.Invoke(new RemedyEnterPassword(message, new RemedyProperties(claimSuffix, providerId, displayName), actionIdentifier));
        }

        public void on_reason(string message, string claimSuffix, string actionIdentifier, string displayName)
        {
            Log.Debug($"On Reason '{message}'");

            // on_reason receives no provider id, so Guid.Empty is passed in its place.
            OnReason?.Invoke(new RemedyReason(message, new RemedyProperties(claimSuffix, Guid.Empty, displayName), actionIdentifier));
        }

        public void on_token_renewal_notification(string id, long timeLeft)
        {
            Log.Debug($"On Token renewal notification '{id}'");

            // timeLeft arrives as a long and is narrowed to int by an explicit cast;
            // on_token_revocation does the same.
            OnTokenRenewal?.Invoke(new TokenRenewal(id, (int)timeLeft));
        }

        public void on_token_revocation(string id, string reason, long timeLeft)
        {
            Log.Debug($"On Token revocation notification '{id}'");

            OnTokenRevocation?.Invoke(new TokenRevocation(id, reason, (int)timeLeft));
        }

        public void on_session_removed(string reason)
        {
            Log.Debug($"On Session removed notification '{reason}'");

            OnSessionRemoved?.Invoke(new SessionRemoved(reason));
        }

        public void on_app_update(JObject apps)
        {
            Log.Debug("On Apps Update notification");

            // Property names of the JObject become dictionary keys, and each value is deserialized
            // into an AppContract. For example, an object with properties "a" and "b" gives two
            // entries keyed "a" and "b".
            Dictionary<string, Contracts.AppContract> appList = apps.ToObject<Dictionary<string, Contracts.AppContract>>();
            OnAppUpdate?.Invoke(new Contracts.AppsContract { Apps = appList });
        }

        public void on_error(long code, string message)
        {
            // The error is only logged; no event passes it on to subscribers.
            Log.Error($"Returned generic error with code '{code}' and message '{message}'");
        }
    }
}
