/*
 * Builds a RestFetcher for a controller URL and gives every connection factory it creates the same
 * optional connection timeout. Only http and https are accepted; any other scheme throws
 * FormatException.
 */
#region

using System;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Communication.Rest.Factory;
using Shared.Http;

#endregion

namespace Shared.Communication.Rpc.Fetcher.Factory
{
	public class MultiFetcherEndpoint
	{
		/// <summary>
		/// Null leaves the timeout choice to JsonRestConnectionFactory.
		/// </summary>
		private readonly int? _connectionTimeout;

		public MultiFetcherEndpoint(int? connectionTimeout = null)
		{
			_connectionTimeout = connectionTimeout;
		}

		public RestFetcher GetFetcher(ControllerUrl controllerUrl, string caCertificate, HttpAcceptHeader acceptHeader = null)
		{
			switch (controllerUrl.Url.Scheme)
			{
				case "https":
				case "http":
					return new RestFetcher(new JsonRestConnectionFactory(controllerUrl.Url, _connectionTimeout), caCertificate, controllerUrl.Spa,
						acceptHeader);
				default: throw new FormatException($"Illegal scheme: '{controllerUrl.Url.Scheme}'");
			}
		}
	}
}
