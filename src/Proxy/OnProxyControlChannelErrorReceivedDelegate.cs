namespace Shared.Proxy
{
    /// <summary>
    /// A control channel message could not be sent to the gateway of the named site.
    /// </summary>
    public delegate void OnProxyControlChannelErrorReceivedDelegate(string siteId);
}
