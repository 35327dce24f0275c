namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 405 Method Not Allowed.
    /// </summary>
    public class HttpNotAllowedException : HttpException
    {
        public HttpNotAllowedException(string message, string body) : base(message, body, 405)
        {
        }
    }
}
