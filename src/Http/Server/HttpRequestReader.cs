using System;

namespace Shared.Http.Server
{
    /// <summary>
    /// Reads the parts of a request line. Only the methods of HttpMethod are known.
    /// </summary>
    public static class HttpRequestReader
    {
        /// <summary>
        /// Takes the upper-case name of the request line ("GET"); an unknown name raises
        /// FormatException.
        /// </summary>
        public static HttpMethod MethodFromString(string upperCaseName)
        {
            switch (upperCaseName)
            {
                case "GET":
                    return HttpMethod.Get;
                case "POST":
                    return HttpMethod.Post;
                case "DELETE":
                    return HttpMethod.Delete;
                default:
                    throw new FormatException($"Unknown HTTP method '{upperCaseName}'.");
            }
        }
    }
}
