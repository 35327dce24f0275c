namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 503 Service Unavailable.
    /// </summary>
    public class HttpServiceUnavailableError : HttpException
    {
        /// <summary>
        /// A subclass of HttpException, so a catch of HttpException also takes it.
        /// </summary>
        public HttpServiceUnavailableError(string message, string body) : base(message, body, 503)
        {
        }
    }
}
