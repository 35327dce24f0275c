namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 406 Not Acceptable: the server does not serve the requested API version.
    /// </summary>
    public class HttpNotAcceptableException : HttpException
    {
        public HttpNotAcceptableException(string message, string body) : base(message, body, 406)
        {
        }
    }
}
