namespace Shared.Http.Server.Interfaces
{
    /// <summary>
    /// Answers one HTTP request that a server received.
    /// </summary>
    public interface IHttpExecutor
    {
        HttpResponse Execute(HttpRequest request);
    }
}
