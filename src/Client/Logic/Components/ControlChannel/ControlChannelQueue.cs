/*
 * Buffers remedy and token notifications as they are raised and hands them to a handler when
 * Process is called. The constructor subscribes AddMessage to six events, and all of them feed a
 * single thread-safe queue in arrival order. Each Process call dequeues at most one item, which
 * CallEvent dispatches by runtime type, so callers must call Process repeatedly to drain the
 * queue.
 */
using System;
using System.Collections.Concurrent;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelQueue
    {
        private readonly ConcurrentQueue<object> _queue = new ConcurrentQueue<object>();

        public ControlChannelQueue(IControlChannelRemedyEvents remedyEvents)
        {
            // AddMessage takes object, which delegate contravariance allows for each typed event.
            // OnEnterPassword and OnAppUpdate are not subscribed, so their payloads never enter
            // the queue.
            remedyEvents.OnOtpAuth += AddMessage;
            remedyEvents.OnDisplayMessage += AddMessage;
            remedyEvents.OnReason += AddMessage;
            remedyEvents.OnTokenRenewal += AddMessage;
            remedyEvents.OnTokenRevocation += AddMessage;
            remedyEvents.OnSessionRemoved += AddMessage;
        }

        public void Process(IControlChannelHandler events)
        {
            Log.Trace($"{nameof(Process)}");

            // This count check is only a shortcut; TryDequeue below still handles the case where
            // the queue was emptied in between.
            if (_queue.Count == 0)
            {
                return;
            }

            Log.Trace($"{nameof(_queue.TryDequeue)}");
            if (_queue.TryDequeue(out object message))
            {
                Log.Trace("Calling event");
                CallEvent(message, events);
            }
        }

        private void AddMessage(object message)
        {
            Log.Debug($"AddMessage {message}");
            _queue.Enqueue(message);
        }

        private static void CallEvent(object message, IControlChannelHandler events)
        {
            Log.Debug($"[CallEvent: message '{message}', '{events}']");
            switch (message)
            {
                case RemedyDisplayMessage remedyDisplayMessage:
                    events.DisplayMessage(remedyDisplayMessage);
                    break;

                case RemedyOtp remedyOtp:
                    events.OtpAuthentication(remedyOtp);
                    break;

                case RemedyReason remedyReason:
                    events.Reason(remedyReason);
                    break;

                case TokenRenewal tokenRenewal:
                    events.TokenRenewal(tokenRenewal);
                    break;

                case TokenRevocation tokenRevocation:
                    events.TokenRevocation(tokenRevocation);
                    break;

                case SessionRemoved sessionRemoved:
                    events.SessionRemoved(sessionRemoved);
                    break;

                default:
                    Log.Error("We have an unknown object in the queue");
                    // By this point the item has already been dequeued, so it is lost rather than
                    // retried.
                    throw new ArgumentException("Unknown object in queue.", nameof(message));
            }
        }
    }
}
