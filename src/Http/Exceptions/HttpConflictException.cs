namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 409 Conflict.
    /// </summary>
    public class HttpConflictException : HttpException
    {
        /// <summary>
        /// Message and body pass to HttpException unchanged; only the status is fixed.
        /// </summary>
        public HttpConflictException(string message, string body) : base(message, body, 409)
        {
        }
    }
}
