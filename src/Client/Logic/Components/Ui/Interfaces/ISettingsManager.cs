using System;
using Shared.Base.Types;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    /// <summary>
    /// The client settings kept between starts. PreferredProvider and DefaultRememberMe are set by
    /// an administrator outside the program; nothing here writes them.
    /// </summary>
    public interface ISettingsManager
    {
        TimeoutSettings TimeoutSettings { get; }

        bool AutoStart { get; set; }

        string DisplayName { get; set; }

        Uri ControllerUrl { get; set; }

        /// <summary>
        /// The same as SetSelectedProvider.
        /// </summary>
        IdentityProvider SelectedProvider { set; }

        /// <summary>
        /// A new provider object built from the stored one, or null.
        /// </summary>
        IdentityProvider GetSelectedProvider();

        void SetSelectedProvider(IdentityProvider provider);

        string PreferredProvider { get; }

        bool DefaultRememberMe { get; }

        bool IsService { get; }

        bool HasPendingVersionUpdate { get; set; }

        /// <summary>
        /// Forgets every stored setting.
        /// </summary>
        void Wipe();
    }
}
