/*
 * Builds the Accept header that asks the controller for a given client API version.
 */
using Shared.Http;

namespace Shared.Client.Logic.Components.Controller.Factory
{
    public static class HeaderFactory
    {
        public static HttpAcceptHeader CreateAcceptHeaderWithApiVersion(int version)
        {
            // The version is not checked here or in the string builder, so any int is formatted as
            // it is; 0 gives client-v0+json.
            var acceptHeader = CreateAcceptHeaderStringWithApiVersion(version);

            return new HttpAcceptHeader { Accept = acceptHeader };
        }

        /// <summary>
        /// Version 4 gives "application/vnd.torlavio.client-v4+json".
        /// </summary>
        public static string CreateAcceptHeaderStringWithApiVersion(int version) => $"application/vnd.torlavio.client-v{version}+json";
    }
}
