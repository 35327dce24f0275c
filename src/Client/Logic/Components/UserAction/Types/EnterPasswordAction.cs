using System;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// Asks for the password of a credentials provider for the claim in RemedyProperties. An
    /// answer only holds the password; whoever raised the action sends it to the controller.
    /// </summary>
    public class EnterPasswordAction : ProviderAction
    {
        public EnterPasswordAction(string message, RemedyProperties remedyProperties)
        {
            Message = message;
            RemedyProperties = remedyProperties;
        }

        public string Message { get; }

        public RemedyProperties RemedyProperties { get; }

        /// <summary>
        /// The password in clear text until it has been sent.
        /// </summary>
        public string Password { get; set; }

        public override Type ContractType => typeof(LiveEnterPasswordCredentialsActionContract);

        /// <summary>
        /// The password is never sent to the interface.
        /// </summary>
        public override LiveActionContract CreateContract(string id)
        {
            return FillContract(new LiveEnterPasswordCredentialsActionContract(Message), id);
        }

        public override void SubmitResponse(LiveActionContract contract)
        {
            var response = ReadContract<LiveEnterPasswordCredentialsActionContract>(contract);
            if (response == null)
            {
                return;
            }

            Password = response.Password;
            RaiseUserInput();
        }
    }
}
