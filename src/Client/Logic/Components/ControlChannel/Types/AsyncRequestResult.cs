/*
 * Pairs a request's value with the exception it failed with; the request handler rethrows a
 * non-null Exception instead of returning Result.
 */
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class AsyncRequestResult<T>
    {
        public readonly Exception Exception;
        public readonly T Result;

        public AsyncRequestResult(T result, Exception exception)
        {
            Result = result;
            Exception = exception;
        }
    }
}
