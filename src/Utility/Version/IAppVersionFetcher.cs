namespace Shared.Utility.Version
{
    /// <summary>
    /// Lets the host report its own name and version instead of the entry assembly's.
    /// </summary>
    public interface IAppVersionFetcher
    {
        ApplicationVersion Version();
    }
}
