using System.Collections.Generic;

namespace Shared.Client.Logic.Components.Ui.Types
{
    /// <summary>
    /// A site as interfaces show it: its name, whether it is connected and through which gateway.
    /// It is not the tunnel configuration of a site.
    /// </summary>
    public class Site
    {
        public string Name { get; set; }

        public bool Connected { get; set; }

        public string ConnectedGateway { get; set; }

        /// <summary>
        /// Same sites with the same state in the same order; two null lists are equal.
        /// </summary>
        public static bool AreSitesEqual(List<Site> sites, List<Site> otherSites)
        {
            if (sites == null || otherSites == null)
            {
                return sites == otherSites;
            }

            if (sites.Count != otherSites.Count)
            {
                return false;
            }

            for (var i = 0; i < sites.Count; i++)
            {
                var site = sites[i];
                var other = otherSites[i];
                if (site.Name != other.Name || site.Connected != other.Connected || site.ConnectedGateway != other.ConnectedGateway)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
