namespace Shared.Proxy
{
    /// <summary>
    /// A JSON-RPC message from the gateway of the named site, parsed into untyped JSON.
    /// </summary>
    public delegate void OnProxyControlChannelMessageReceivedDelegate(string site, object jsonMessage);
}
