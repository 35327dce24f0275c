namespace Shared.Client.App
{
    /// <summary>
    /// The settings interfaces show and change; a copy of the stored values, which the business
    /// logic persists when an interface changes them.
    /// </summary>
    public class AppSettings
    {
        public bool AutoStart { get; set; }

        public ClientProfile Profile { get; set; }

        public ClientType ClientType { get; set; }
    }
}
