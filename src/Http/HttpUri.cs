namespace Shared.Http
{
    /// <summary>
    /// The request target as written in the request line: path and query, e.g.
    /// "/device-scripts/download?name=a". It is sent as given, without checks or escaping.
    /// </summary>
    public class HttpUri
    {
        private readonly string _location;

        public HttpUri(string location)
        {
            _location = location;
        }

        public override string ToString()
        {
            return _location;
        }
    }
}
