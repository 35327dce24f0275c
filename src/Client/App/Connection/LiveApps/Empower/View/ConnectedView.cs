using System.Linq;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.App.Connection.LiveApps.Empower.View.Data;
using Shared.Client.App.Connection.LiveApps.Legacy.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;

namespace Shared.Client.App.Connection.LiveApps.Empower.View
{
    /// <summary>
    /// Builds the screen of a signed-in session from the model; a prompt with neither a legacy
    /// form nor a name here is left out of it.
    /// </summary>
    public class ConnectedView
    {
        private readonly EmpowerActionCenter _actionCenter;

        public ConnectedView(EmpowerActionCenter actionCenter)
        {
            _actionCenter = actionCenter;
        }

        public object GetContract(ModelData model)
        {
            return new ConnectedViewContract
            {
                View = model.View,
                DisplayName = model.DisplayName,
                StatusMessage = model.StatusMessage,
                Sites = model.Sites.Select(site => new LiveServiceContract
                {
                    Name = site.Name,
                    Connected = site.Connected,
                    Gateway = site.ConnectedGateway
                }).ToList(),
                Prompts = model.Prompts
                    .Select(prompt =>
                    {
                        // Each prompt's id comes from the action center, so an answer that names
                        // this id can be matched to its prompt.
                        var id = _actionCenter.GetId(prompt);
                        // A prompt this view names comes first; otherwise the prompt builds its
                        // own legacy contract. Either may be null, and the Where below drops it.
                        return CreatePromptContract(prompt, id) ?? prompt.CreateContract(id);
                    })
                    .Where(contract => contract != null)
                    .ToList(),
                Apps = model.Apps.Select(app => new ListedAppContract
                {
                    Id = app.Key,
                    DisplayName = app.Value.DisplayName,
                    Status = app.Value.Status.ToString().ToLowerInvariant()
                }).ToList()
            };
        }

        /// <summary>
        /// Names the prompts the Empower interface answers by id after the call that answers them:
        /// respondMfaCode or respondReason for a remedy, respondRenewCredentials,
        /// respondRenewCertificate or respondRenewSaml for a renewal.
        /// </summary>
        private static LiveActionContract CreatePromptContract(IAction prompt, string id)
        {
            // These names are what the Empower interface matches a prompt on. Renaming one breaks
            // its pairing with the respond call named in the summary.
            var contract = prompt is OtpAction otp ? new PromptContract("mfaCode", otp.Message)
                : prompt is ReasonAction reason ? new PromptContract("reason", reason.Message)
                : prompt is CredentialsLoginAction ? new PromptContract("renewCredentials", null)
                : prompt is CertificateLoginAction ? new PromptContract("renewCertificate", null)
                : prompt is SamlLoginAction ? new PromptContract("renewSaml", null) : null;
            if (contract != null)
            {
                // A credentials prompt prefers the message beside its fields; when that is null,
                // the general error is used.
                var error = (prompt as CredentialsLoginAction)?.CredentialsErrorMessage ?? ((ProviderAction)prompt).ErrorMessage;
                // Only an OTP seed that is a SecretOtp fills the secret, barcode and URL fields;
                // for any other prompt or seed they stay null.
                var seed = (prompt as OtpAction)?.Seed as SecretOtp;
                contract.Id = id;
                contract.ErrorMessage = error?.Message;
                contract.HasError = ErrorMessage.HasError(error);
                contract.Secret = seed?.Secret;
                contract.Barcode = seed?.Barcode;
                contract.OtpAuthUrl = seed?.OtpAuthUrl;
            }

            return contract;
        }
    }
}
