using System;

namespace Shared.Client.Logic.Components.ClientApps.Interfaces
{
    /// <summary>
    /// Opens an app's URI the way the platform opens links; it may throw an
    /// ErrorMessageException when the platform cannot open it.
    /// </summary>
    public interface IAppLauncher
    {
        void Launch(Uri uri);
    }
}
