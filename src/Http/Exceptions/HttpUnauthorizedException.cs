namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 401 Unauthorized.
    /// </summary>
    public class HttpUnauthorizedException : HttpException
    {
        /// <summary>
        /// Message and body pass to HttpException unchanged; only the status is fixed.
        /// </summary>
        public HttpUnauthorizedException(string message, string body) : base(message, body, HttpResponseCode.NotAuthorized)
        {
        }
    }
}
