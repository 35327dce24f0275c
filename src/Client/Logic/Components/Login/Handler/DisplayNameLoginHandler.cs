/*
 * Runs the display-name step of login. It prefills the name from settings and allows auto-login
 * whenever a name is saved. Input is checked with DisplayNameValidation, and the validated name is
 * stored in both the in-memory profile and the settings. The flow then moves to ControllerUrl and
 * carries the action's TryAutoLogin flag forward.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Profiling;

namespace Shared.Client.Logic.Components.Login.Handler
{
    public class DisplayNameLoginHandler : LoginHandler<SetDisplayNameAction>
    {
        private readonly ISettingsManager _settingsManager;
        public override LoginState StateToFixPrerequisites => LoginState.DisplayName;

        public DisplayNameLoginHandler(IActionCenterProvider actionCenter, ISettingsManager settingsManager) :
            base(actionCenter)
        {
            _settingsManager = settingsManager;
        }


        protected override void DefaultActionData(SetDisplayNameAction action)
        {
            action.DisplayName = _settingsManager.DisplayName;
        }

        /// <summary>
        /// allowAutoLogin is ignored; only a non-empty saved name counts.
        /// </summary>
        protected override bool CanAutoLogin(bool allowAutoLogin)
        {
            return !string.IsNullOrEmpty(_settingsManager.DisplayName);
        }

        protected override string AutoLoginText(SetDisplayNameAction action)
        {
            // This step has no auto-login status text.
            return "";
        }

        protected override void HandleInput(SetDisplayNameAction action)
        {
            // The value stored is the validated displayName output, which can differ from the raw
            // action.DisplayName.
            if (!DisplayNameValidation.Validate(action.DisplayName, out var displayName, out var error))
            {
                action.ErrorMessage = error;
                RequestNewInput(action);
                return;
            }

            StoreDisplayName(displayName);
            // TryAutoLogin is passed on in the result so the next step can try auto-login.
            Finish(new LoginHandlerResult(LoginState.ControllerUrl, null, action.TryAutoLogin));
        }

        private void StoreDisplayName(string displayName)
        {
            ActionCenter.AppSettings.Profile.DisplayName = displayName;
            // Writing to the profile as well as the settings keeps the current in-memory profile
            // consistent with what is saved.
            _settingsManager.DisplayName = displayName;
        }

        protected override void HandleCancel(SetDisplayNameAction action)
        {
            Finish(LoginState.DisplayName);
        }

        protected override void RemoveErrorMessages(SetDisplayNameAction action)
        {
        }
    }
}
