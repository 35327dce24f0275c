using System;

namespace Shared.Communication.Rpc.Fetcher.Factory
{
    /// <summary>
    /// Sends REST requests to one server. The location is "method:path", e.g. "GET:/x"; headers
    /// are objects whose public properties become header fields.
    /// </summary>
    public interface IRestFetcher : IDisposable
    {
        TReturnType Fetch<TReturnType, TParameterType>(string location, TParameterType inData, object[] headers,
            int extraTimeout = 0) where TReturnType : new();
    }
}
