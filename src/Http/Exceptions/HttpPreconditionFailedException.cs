namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 412 Precondition Failed.
    /// </summary>
    public class HttpPreconditionFailedException : HttpException
    {
        /// <summary>
        /// Message and body pass to HttpException unchanged; only the status is fixed.
        /// </summary>
        public HttpPreconditionFailedException(string message, string body) : base(message, body, 412)
        {
        }
    }
}
