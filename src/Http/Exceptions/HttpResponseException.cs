namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Any non-success status without a type of its own; StatusCode is the response's code.
    /// </summary>
    public class HttpResponseException : HttpException
    {
        public HttpResponseException(string message, string body, HttpResponseCode code,
            HttpResponseMessage responseMessage) : base(message, body, code.Code)
        {
        }
    }
}
