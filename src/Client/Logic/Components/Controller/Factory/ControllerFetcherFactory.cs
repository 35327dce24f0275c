/*
 * Creates a fetcher whose Accept header names the requested API version and connects it. The
 * connected fetcher is wrapped in a ControllerFetcher only when the version equals SupportedApi;
 * any other version throws.
 */
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Communication.Rpc.Fetcher.Factory;
using Shared.Debug;
using Shared.Http;

namespace Shared.Client.Logic.Components.Controller.Factory
{
    public class ControllerFetcherFactory
    {
        public const int SupportedApi = 4;

        public IControllerFetcher CreateControllerFetcher(int apiVersion, ControllerUrl controllerUrl, string caCertificate, int connectionTimeout)
        {
            var header = HeaderFactory.CreateAcceptHeaderWithApiVersion(apiVersion);
            var fetcher = new MultiFetcherEndpoint(connectionTimeout).GetFetcher(controllerUrl, caCertificate, header);
            // Connect runs before the version check, so an unsupported version still makes a
            // connection and only then throws.
            fetcher.Connect();

            if (apiVersion == SupportedApi)
            {
                Log.Info("Using Controller API V" + SupportedApi);
                return new ControllerFetcher(fetcher);
            }

            Log.Warn($"No compatible controller API for '{apiVersion}'");
            // Thrown with a null inner exception; for example, apiVersion 3 logs a warning and
            // ends here.
            throw new ApiVersionIncompatibleException(DisplayMessages.ApiIncompatibleError, null);
        }
    }
}
