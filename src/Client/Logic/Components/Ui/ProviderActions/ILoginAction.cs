using System.Collections.Generic;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// A sign-in step waiting for input. Without a user, ServiceResponse answers it from the
    /// service configuration.
    /// </summary>
    public interface ILoginAction : IAction
    {
        /// <summary>
        /// True from a submit until the step asks for input again.
        /// </summary>
        bool Authenticating { get; }

        void SubmitWithLinks(bool tryAutoLogin, bool gotoControllerUrl, bool gotoProvider);

        /// <summary>
        /// May hold entries without an error; null when the step has no messages.
        /// </summary>
        IEnumerable<ErrorMessage> GetErrorMessages();

        /// <summary>
        /// Throws ProviderNotSupportedException for a step the configuration cannot answer.
        /// </summary>
        void ServiceResponse(IConfiguratorManager configuratorManager);
    }
}
