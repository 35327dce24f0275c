/*
 * Base for per-extension script launchers: a subclass fixes the extension it serves, builds the
 * ProcessStartInfo for a script path and arguments, and may override the two start hooks, which do
 * nothing by default.
 */
using System.Diagnostics;

namespace Shared.Client.DeviceClaims.Implementations
{
    public abstract class ScriptExtensionHandler
    {
        public readonly string Extension;

        protected ScriptExtensionHandler(string extension)
        {
            Extension = extension;
        }

        public abstract ProcessStartInfo CreateProcessInfo(string filePath, string args);

        public virtual void BeforeProcessStart()
        {
        }

        public virtual void AfterProcessStart()
        {
        }
    }
}
