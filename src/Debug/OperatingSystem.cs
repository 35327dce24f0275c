namespace Shared.Debug
{
    /// <summary>
    /// The operating system families the client tells apart.
    /// </summary>
    public enum OperatingSystem
    {
        Windows,
        Linux,
        Mac
    }
}
