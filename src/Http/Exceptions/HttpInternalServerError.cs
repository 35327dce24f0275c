namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 500 Internal Server Error.
    /// </summary>
    public class HttpInternalServerError : HttpException
    {
        public HttpInternalServerError(string message, string body) : base(message, body, HttpResponseCode.ServerInternalError)
        {
        }
    }
}
