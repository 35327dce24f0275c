namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// What a remedy asks and for which claim and provider; ActionIdentifier names the remedy
    /// within its app.
    /// </summary>
    public class ClientAppRemedyParams
    {
        public ClientAppRemedyParams(string message, string providerId, string claimSuffix, string actionIdentifier)
        {
            Message = message;
            ProviderId = providerId;
            ClaimSuffix = claimSuffix;
            ActionIdentifier = actionIdentifier;
        }

        public string Message { get; }

        public string ProviderId { get; }

        public string ClaimSuffix { get; }

        public string ActionIdentifier { get; }
    }
}
