using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Proxy
{
    /// <summary>
    /// The proxy tunnel's site statuses changed. The same Sites instance is passed every time and
    /// keeps changing, so a listener that keeps it must copy it.
    /// </summary>
    public delegate void OnProxySiteStatusChangedDelegate(Sites sites, string ip4, string ip6);
}
