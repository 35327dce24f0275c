namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// How far the tunnel to a site got. The default, Down, counts as not connected.
    /// </summary>
    public enum SiteState
    {
        Down,
        /// <summary>The TLS tunnel to a gateway is open; the gateway has not reported ready.</summary>
        Connected,
        /// <summary>The gateway reported the tunnel ready.</summary>
        Up
    }
}
