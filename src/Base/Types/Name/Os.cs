namespace Shared.Base.Types.Name
{
    /// <summary>
    /// The operating system as a device claim: name, version, distribution, kind (e.g.
    /// "desktop"), architecture, host name and, where known, the platform's own details.
    /// </summary>
    public class Os
    {
        public Os(string name, string version, string distribution, string kind, string architecture, string machineName, object details)
        {
            Name = name;
            Version = version;
            Distribution = distribution;
            Kind = kind;
            Architecture = architecture;
            MachineName = machineName;
            Details = details;
        }

        public string Name { get; }

        public string Version { get; }

        public string Distribution { get; }

        public string Kind { get; }

        public string Architecture { get; }

        public string MachineName { get; }

        public object Details { get; }
    }
}
