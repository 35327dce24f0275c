/*
 * Turns a callback-style request into a blocking one. CreateRequest hands out a callback that
 * stores the result under a lock and signals an AutoResetEvent. WaitForResult blocks on that
 * event. GetResult then returns the stored value or rethrows its exception, clearing the slot for
 * the next request.
 */
using System;
using System.Threading;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    public class ControlChannelRequestHandler<T> : IControlChannelRequestHandler<T>
    {
        private readonly object _requestLock = new object();
        /// <summary>
        /// This is an auto-reset event. A Set that comes before WaitOne leaves it signaled, so the
        /// wait returns at once, and each WaitOne consumes one signal.
        /// </summary>
        private readonly AutoResetEvent _waitForResult = new AutoResetEvent(false);

        private AsyncRequestResult<T> _result;

        public Action<AsyncRequestResult<T>> CreateRequest()
        {
            return CollectResult;
        }

        private void CollectResult(AsyncRequestResult<T> requestResult)
        {
            lock (_requestLock)
            {
                Log.Debug($"Collected result '{requestResult.Result}' with exception '{requestResult.Exception}'");
                _result = new AsyncRequestResult<T>(requestResult.Result, requestResult.Exception);
                _waitForResult.Set();
            }
        }

        /// <summary>
        /// Call this only after a result has been collected. The slot is cleared before returning
        /// or throwing, so a second call without a new result finds it empty.
        /// </summary>
        public T GetResult()
        {
            lock (_requestLock)
            {
                var result = _result;
                _result = null;
                if (result.Exception != null)
                {
                    throw result.Exception;
                }
                return result.Result;
            }
        }

        public bool ResultCollected()
        {
            lock (_requestLock)
            {
                return _result != null;
            }
        }

        public void WaitForResult()
        {
            _waitForResult.WaitOne();
        }
    }
}
