using System;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Utility;

namespace Shared.Client.Logic.Components.ClientApps
{
    /// <summary>
    /// Opens an app's URI with the operating system's default handler; a failure comes back as
    /// an ErrorMessageException.
    /// </summary>
    public class ShellAppLauncher : IAppLauncher
    {
        public void Launch(Uri uri)
        {
            ProcessExecution.OpenUrl(uri.OriginalString);
        }
    }
}
