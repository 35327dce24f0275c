using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.ControlChannel.Contracts;

namespace Shared.Client.Logic.Components.ClientApps
{
    /// <summary>
    /// Turns the gateway's app list into the client's apps. The whole list is refused with an
    /// InvalidDataException when one app has an unknown status or no absolute URL, or a remedy
    /// has no action identifier, because such an app could be neither launched nor remedied.
    /// </summary>
    public static class ClientAppParser
    {
        public static Dictionary<string, ClientApp> Parse(AppsContract apps)
        {
            if (apps?.Apps == null)
            {
                throw new InvalidDataException("The app update has no app list.");
            }

            return apps.Apps.ToDictionary(app => app.Key, app => ParseApp(app.Key, app.Value));
        }

        private static ClientApp ParseApp(string id, AppContract app)
        {
            if (app == null)
            {
                throw new InvalidDataException($"App '{id}' has no data.");
            }

            if (!Enum.TryParse(app.Status, true, out ClientAppStatus status) || !Enum.IsDefined(typeof(ClientAppStatus), status))
            {
                throw new InvalidDataException($"App '{id}' has the unknown status '{app.Status}'.");
            }

            if (!Uri.TryCreate(app.AppData?.Url, UriKind.Absolute, out var url))
            {
                throw new InvalidDataException($"App '{id}' has no valid URL '{app.AppData?.Url}'.");
            }

            var remedies = (app.Remedies ?? new List<AppRemedyContract>()).Select(remedy => ParseRemedy(id, remedy)).ToList();
            return new ClientApp(app.DisplayName, status, new ClientAppData(url), remedies);
        }

        private static ClientAppRemedy ParseRemedy(string id, AppRemedyContract remedy)
        {
            if (string.IsNullOrEmpty(remedy?.Params?.ActionIdentifier))
            {
                throw new InvalidDataException($"A remedy of app '{id}' has no action identifier.");
            }

            var parameters = remedy.Params;
            return new ClientAppRemedy(remedy.Method,
                new ClientAppRemedyParams(parameters.Message, parameters.ProviderId, parameters.ClaimSuffix, parameters.ActionIdentifier),
                remedy.Active);
        }
    }
}
