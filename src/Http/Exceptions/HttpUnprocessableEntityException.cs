namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 422 Unprocessable Entity.
    /// </summary>
    public class HttpUnprocessableEntityException : HttpException
    {
        /// <summary>
        /// Message and body pass to HttpException unchanged; only the status is fixed.
        /// </summary>
        public HttpUnprocessableEntityException(string message, string body) : base(message, body, 422)
        {
        }
    }
}
