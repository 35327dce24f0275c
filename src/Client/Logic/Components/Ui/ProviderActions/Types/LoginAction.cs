using System.Collections.Generic;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions.Types
{
    /// <summary>
    /// Base of the sign-in steps. A submit records the links the user followed and marks the
    /// step as authenticating; the step's handler clears Authenticating when it asks for input
    /// again.
    /// </summary>
    public abstract class LoginAction : ProviderAction, ILoginAction, IViewAction
    {
        public bool Authenticating { get; set; }

        /// <summary>
        /// Asks the following steps to go on without prompting where they can.
        /// </summary>
        public bool TryAutoLogin { get; private set; }

        public bool GotoControllerUrl { get; private set; }

        public bool GotoProvider { get; private set; }

        public void Submit()
        {
            SubmitWithLinks(false, false, false);
        }

        public void SubmitWithLinks(bool tryAutoLogin, bool gotoControllerUrl, bool gotoProvider)
        {
            TryAutoLogin = tryAutoLogin;
            GotoControllerUrl = gotoControllerUrl;
            GotoProvider = gotoProvider;
            Authenticating = true;
            RaiseUserInput();
        }

        public virtual IEnumerable<ErrorMessage> GetErrorMessages()
        {
            return new List<ErrorMessage> { ErrorMessage };
        }

        public abstract void ServiceResponse(IConfiguratorManager configuratorManager);

        protected T FillLoginContract<T>(T contract, string id) where T : LiveLoginContract
        {
            FillContract(contract, id);
            contract.Authenticating = Authenticating;
            return contract;
        }

        /// <summary>
        /// Submits with the links the interface's answer carries.
        /// </summary>
        protected void SubmitLoginContract(LiveLoginContract contract)
        {
            SubmitWithLinks(false, contract.GotoControllerUrl, contract.GotoProvider);
        }
    }
}
