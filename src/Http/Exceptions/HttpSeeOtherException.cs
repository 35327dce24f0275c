namespace Shared.Http.Exceptions
{
    /// <summary>
    /// Status 303 See Other; Location is the address to continue at, null when the response
    /// named none.
    /// </summary>
    public class HttpSeeOtherException : HttpException
    {
        public HttpSeeOtherException(string message, string body, string location) : base(message, body, 303)
        {
            Location = location;
        }

        public string Location { get; }
    }
}
