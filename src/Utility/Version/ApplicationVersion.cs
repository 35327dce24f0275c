/*
 * Name and version pair. Current prefers a VersionFetcher set globally, then the entry assembly's
 * name and informational version, then a fixed fallback.
 */
using System.Reflection;

namespace Shared.Utility.Version
{
    public class ApplicationVersion
    {
        public ApplicationVersion(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }

        /// <summary>
        /// Static, so setting it changes what Current returns everywhere in the process.
        /// </summary>
        public static IAppVersionFetcher VersionFetcher { get; set; } = null;

        public override string ToString()
        {
            return $"{Name} {Version}";
        }

        public static ApplicationVersion Current()
        {
            if (VersionFetcher != null)
            {
                return VersionFetcher.Version();
            }

            var assembly = Assembly.GetEntryAssembly();
            // There may be no managed entry assembly, for example under some hosts, so a fixed
            // pair is returned instead.
            if (assembly == null)
            {
                return new ApplicationVersion("EvsaTix SDP Service", "0.0.0");
            }

            // A missing attribute leaves Version null, and ToString then prints the name followed
            // by a trailing space.
            var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            return new ApplicationVersion(assembly.GetName().Name, informationalVersion);
        }
    }
}
