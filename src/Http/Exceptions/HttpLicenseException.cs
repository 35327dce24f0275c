namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 402 Payment Required: the controller's license does not allow the request.
    /// </summary>
    public class HttpLicenseException : HttpException
    {
        public HttpLicenseException(string message, string body) : base(message, body, 402)
        {
        }
    }
}
