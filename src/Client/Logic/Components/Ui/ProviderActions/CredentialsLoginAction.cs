using System;
using System.Collections.Generic;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Asks for a username and password for a credentials provider; the password is held in
    /// clear text until the step has used it.
    /// </summary>
    public class CredentialsLoginAction : LoginAction
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }

        /// <summary>
        /// Whether remembered credentials can be stored on this device.
        /// </summary>
        public bool CredentialStorageAvailable { get; set; }

        /// <summary>
        /// The error shown next to the credential fields, as opposed to ErrorMessage for the step.
        /// </summary>
        public ErrorMessage CredentialsErrorMessage { get; set; }

        public override Type ContractType => typeof(LiveCredentialProviderContract);

        /// <summary>
        /// The password is never sent to the interface.
        /// </summary>
        public override LiveActionContract CreateContract(string id)
        {
            var contract = FillLoginContract(new LiveCredentialProviderContract(), id);
            contract.Username = Username;
            contract.RememberMe = RememberMe;
            contract.CredentialStorageAvailable = CredentialStorageAvailable;
            contract.CredentialsErrorMessage = CredentialsErrorMessage?.Message;
            return contract;
        }

        public override void SubmitResponse(LiveActionContract contract)
        {
            var response = ReadContract<LiveCredentialProviderContract>(contract);
            if (response == null)
            {
                return;
            }

            Username = response.Username;
            Password = response.Password;
            RememberMe = response.RememberMe;
            SubmitLoginContract(response);
        }

        public override IEnumerable<ErrorMessage> GetErrorMessages()
        {
            return new List<ErrorMessage> { ErrorMessage, CredentialsErrorMessage };
        }

        public override void ServiceResponse(IConfiguratorManager configuratorManager)
        {
            var credentials = configuratorManager.GetCredentials();
            if (credentials == null)
            {
                throw new ProviderNotSupportedException("No credentials are configured.");
            }

            Username = credentials.Username;
            Password = credentials.Password;
            Submit();
        }
    }
}
