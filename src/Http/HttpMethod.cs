namespace Shared.Http
{
    /// <summary>
    /// The request methods the REST client sends; the request line carries the name upper-cased.
    /// </summary>
    public enum HttpMethod
    {
        Get,
        Post,
        Delete
    }
}
