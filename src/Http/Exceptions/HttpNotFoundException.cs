/*
 * Gives a 404 answer its own exception type, so callers can catch it alone.
 */
namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 404 Not Found.
    /// </summary>
    public class HttpNotFoundException : HttpException
    {
        /// <summary>
        /// StatusCode is fixed at 404; the caller supplies only reason text and body.
        /// </summary>
        public HttpNotFoundException(string message, string body) : base(message, body, 404)
        {
        }
    }
}
