using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ClientApps.Remedies
{
    /// <summary>
    /// Turns an app's remedy into the same request the gateway's control channel would make, so
    /// the user-action logic shows and answers both alike. A remedy of no known kind gives null,
    /// which the user-action logic ends at once.
    /// </summary>
    public static class RemedyCreation
    {
        public static IConsumable CreateConsumable(ClientAppRemedy remedy)
        {
            var parameters = remedy.Params;
            switch (remedy.Method)
            {
                case RemedyType.DisplayMessage:
                    return new RemedyDisplayMessage(parameters.Message, parameters.ActionIdentifier);
                case RemedyType.Otp:
                    return new RemedyOtp(parameters.Message, CreateProperties(parameters), parameters.ActionIdentifier);
                case RemedyType.EnterPassword:
                    return new RemedyEnterPassword(parameters.Message, CreateProperties(parameters), parameters.ActionIdentifier);
                case RemedyType.Reason:
                    return new RemedyReason(parameters.Message, CreateProperties(parameters), parameters.ActionIdentifier);
                default:
                    Log.Warn($"[RemedyCreation: unknown remedy method '{remedy.Method}']");
                    return null;
            }
        }

        private static RemedyProperties CreateProperties(ClientAppRemedyParams parameters)
        {
            return new RemedyProperties(parameters.ClaimSuffix, parameters.ProviderId, null);
        }
    }
}
