using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Logic.Provider.Interfaces
{
    /// <summary>
    /// A new tunnel site configuration was built and waits to be deployed.
    /// </summary>
    public delegate void SiteConfigUpdated(SiteConfig siteConfig);
}
