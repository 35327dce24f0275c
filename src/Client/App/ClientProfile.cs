using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.App
{
    /// <summary>
    /// The sign-in profile shown to interfaces, built from the stored settings; the login steps
    /// update it in memory as the user moves through them, and nothing here is persisted.
    /// </summary>
    public class ClientProfile
    {
        public string DisplayName { get; set; }

        public Uri ControllerUrl { get; set; }

        public List<IdentityProvider> Providers { get; set; }

        public IdentityProvider SelectedProvider { get; set; }

        /// <summary>
        /// The stored name, controller URL and provider; the provider list is only known once the
        /// controller has been asked.
        /// </summary>
        public static ClientProfile CreateFromDefault(ISettingsManager settingsManager)
        {
            return new ClientProfile
            {
                DisplayName = settingsManager.DisplayName,
                ControllerUrl = settingsManager.ControllerUrl,
                SelectedProvider = settingsManager.GetSelectedProvider()
            };
        }
    }
}
