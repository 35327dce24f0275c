namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 502 Bad Gateway.
    /// </summary>
    public class HttpBadGatewayException : HttpException
    {
        /// <summary>
        /// Message and body pass to HttpException unchanged; only the status is fixed.
        /// </summary>
        public HttpBadGatewayException(string message, string body) : base(message, body, 502)
        {
        }
    }
}
