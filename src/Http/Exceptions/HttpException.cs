using System;

namespace Shared.Http.Exceptions
{
    /// <summary>
    /// A response with a non-success status. Not an IOException: callers tell a failed transport
    /// from an answered request by type. Message is the status reason text.
    /// </summary>
    public class HttpException : Exception
    {
        protected HttpException(string message, string body, int statusCode) : base(message)
        {
            Body = body;
            StatusCode = statusCode;
        }

        public int StatusCode { get; }

        public string Body { get; }
    }
}
