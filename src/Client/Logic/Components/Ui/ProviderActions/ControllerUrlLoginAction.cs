using System;
using System.Collections.Generic;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Asks for the controller URL as the user types it; the step normalises it.
    /// </summary>
    public class ControllerUrlLoginAction : LoginAction
    {
        public string ControllerUrlDisplayString { get; set; }

        public Uri ControllerUrl { get; set; }

        public bool HasSavedUrl { get; set; }

        /// <summary>
        /// The user asked to forget the saved URL and what belongs to it.
        /// </summary>
        public bool ClearControllerUrl { get; set; }

        public string CaFingerprint { get; set; }

        /// <summary>
        /// The error shown next to the URL field, as opposed to ErrorMessage for the whole step.
        /// </summary>
        public ErrorMessage ControllerErrorMessage { get; set; }

        public override Type ContractType => typeof(LiveControllerUrlContract);

        public override LiveActionContract CreateContract(string id)
        {
            var contract = FillLoginContract(new LiveControllerUrlContract(), id);
            contract.InputtedControllerUrl = ControllerUrlDisplayString;
            contract.ControllerUrlErrorMessage = ControllerErrorMessage?.Message;
            contract.SavedUrl = HasSavedUrl;
            contract.ClearControllerUrl = ClearControllerUrl;
            return contract;
        }

        public override void SubmitResponse(LiveActionContract contract)
        {
            var response = ReadContract<LiveControllerUrlContract>(contract);
            if (response == null)
            {
                return;
            }

            ControllerUrlDisplayString = response.InputtedControllerUrl;
            ClearControllerUrl = response.ClearControllerUrl;
            SubmitLoginContract(response);
        }

        public override IEnumerable<ErrorMessage> GetErrorMessages()
        {
            return new List<ErrorMessage> { ErrorMessage, ControllerErrorMessage };
        }

        /// <summary>
        /// The configured URL replaces the prefilled one; without one nothing is submitted that
        /// the step could take for a URL, so no controller is asked.
        /// </summary>
        public override void ServiceResponse(IConfiguratorManager configuratorManager)
        {
            ControllerUrlDisplayString = configuratorManager.ServiceControllerUrl;
            Submit();
        }
    }
}
