using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Url;
using Shared.Service.Exceptions;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Asks which identity provider to sign in with: a name typed or answered by the interface
    /// (SelectedProviderName) or the one picked in the list (SelectListProvider).
    /// </summary>
    public class IdentityProviderLoginAction : LoginAction
    {
        public List<IdentityProvider> Providers { get; set; }

        public Uri ControllerUrl { get; set; }

        public IdentityProvider SelectListProvider { get; set; }

        public string SelectedProviderName { get; private set; }

        public string ValidationError { get; set; }

        /// <summary>
        /// The provider is already chosen and the list need not be shown.
        /// </summary>
        public bool GotoAuthentication { get; set; }

        public override Type ContractType => typeof(LiveIdentityProviderContract);

        public override LiveActionContract CreateContract(string id)
        {
            var contract = FillLoginContract(new LiveIdentityProviderContract(), id);
            contract.Providers = Providers?.Select(provider => provider.DisplayName).ToArray();
            contract.DefaultProvider = SelectListProvider?.DisplayName;
            contract.SelectedProvider = SelectedProviderName;
            contract.ValidationErrorMessage = ValidationError;
            contract.InputtedControllerUrl = ControllerUrl == null ? null : UrlFormatter.UserifyControllerUrl(ControllerUrl);
            return contract;
        }

        public override IEnumerable<ErrorMessage> GetErrorMessages()
        {
            return new List<ErrorMessage> { ErrorMessage, new ErrorMessage(ValidationError) };
        }

        public override void SubmitResponse(LiveActionContract contract)
        {
            var response = ReadContract<LiveIdentityProviderContract>(contract);
            if (response == null)
            {
                return;
            }

            SelectedProviderName = response.SelectedProvider;
            SubmitLoginContract(response);
        }

        /// <summary>
        /// The configured provider wins over the one picked in the list; with neither there is
        /// nothing to submit.
        /// </summary>
        public override void ServiceResponse(IConfiguratorManager configuratorManager)
        {
            SelectedProviderName = configuratorManager.ServiceProvider;
            if (string.IsNullOrEmpty(SelectedProviderName) && SelectListProvider == null)
            {
                throw new ProviderNotSupportedException("No identity provider is configured.");
            }

            Submit();
        }
    }
}
