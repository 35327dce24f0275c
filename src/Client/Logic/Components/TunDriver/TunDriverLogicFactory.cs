using Shared.Client.Logic.Provider.Interfaces;
using Shared.Proxy;

namespace Shared.Client.Logic.Components.TunDriver
{
    /// <summary>
    /// Builds each session's tunnel driver logic over the one tunnel of the process.
    /// </summary>
    public class TunDriverLogicFactory
    {
        private readonly ITunDevice _tunDevice;

        public TunDriverLogicFactory(ITunDevice tunDevice)
        {
            _tunDevice = tunDevice;
        }

        public TunDriverLogic Create(ISiteStatusProvider siteStatusProvider)
        {
            return new TunDriverLogic(_tunDevice, siteStatusProvider);
        }
    }
}
