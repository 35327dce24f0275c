namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 403 Forbidden.
    /// </summary>
    public class HttpForbiddenException : HttpException
    {
        /// <summary>
        /// Message and body pass to HttpException unchanged; only the status is fixed.
        /// </summary>
        public HttpForbiddenException(string message, string body) : base(message, body, 403)
        {
        }
    }
}
