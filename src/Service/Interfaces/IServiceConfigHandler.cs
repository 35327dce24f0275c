namespace Shared.Service.Interfaces
{
    /// <summary>
    /// Told by the configuration API when the stored configuration has changed.
    /// </summary>
    public interface IServiceConfigHandler
    {
        /// <summary>
        /// Makes the next sign-in use the stored configuration.
        /// </summary>
        void Reload();
    }
}
