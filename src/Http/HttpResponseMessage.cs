namespace Shared.Http
{
    /// <summary>
    /// Wraps a response's status text so exception constructors can take it.
    /// </summary>
    public class HttpResponseMessage
    {
        public HttpResponseMessage(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
