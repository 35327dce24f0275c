/*
 * Calls controller REST endpoints across the controller's resolved IP addresses. Connect, or the
 * first Fetch, resolves the IPs and creates a RestBase on the first IP that answers, and later
 * fetches reuse it. Fetch turns a "method:path" location and header objects into a Request. On I/O
 * or 5xx failures it drops the connection and moves on through the IPs, resolving once more when a
 * reused connection fails. _restConnection is the state that Connect, Fetch and Dispose share.
 */
#region

using System;
using System.IO;
using System.Reflection;
using Shared.Client.Resources;
using Shared.Client.Spa;
using Shared.Communication.Rest;
using Shared.Communication.Rest.Factory;
using Shared.Debug;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Http.Header;
using Shared.Http.Server;
using Shared.Openssl.Exceptions;

#endregion

namespace Shared.Communication.Rpc.Fetcher.Factory
{
	public class RestFetcher : IRestFetcher
	{
		private readonly string _caCertificate;
		private readonly SpaConfig _spa;

		private readonly JsonRestConnectionFactory _rest;
		/// <summary>
		/// Null until a connection succeeds, and null again after Dispose or a failed request;
		/// Fetch recreates it whenever it is null.
		/// </summary>
		private RestBase _restConnection;

		/// <summary>
		/// Its properties are added as headers on every Fetch, after the caller's header objects.
		/// </summary>
		public HttpAcceptHeader AcceptHeader { get; set; }

		public RestFetcher(JsonRestConnectionFactory rest, string caCertificate, SpaConfig spa, HttpAcceptHeader acceptHeader = null)
		{
			_rest = rest;
			_caCertificate = caCertificate;
			_spa = spa;
			AcceptHeader = acceptHeader;
		}

		/// <summary>
		/// Each IOException from CreateRest moves on to the next IP, and the last IP's exception is
		/// rethrown. Any other exception propagates at once.
		/// </summary>
		public void Connect()
		{
			_rest.ResolveIps();
			while (_rest.HasMoreIps())
			{
				try
				{
					_restConnection = _rest.CreateRest(_caCertificate, _spa);
				}
				catch (IOException)
				{
					_rest.NextIp();
					if (!_rest.HasMoreIps())
					{
						throw;
					}

					continue;
				}

				break;
			}

			// Reached when no IP was available, so the loop body never ran.
			if (_restConnection == null)
			{
				throw new OpenSslConnectException(DisplayMessages.CouldNotEstablishConnection);
			}
		}

		public void Dispose()
		{
			if (_restConnection != null)
			{
				_restConnection.Dispose();
				_restConnection = null;
			}
		}

		public TReturnType Fetch<TReturnType, TParameterType>(string location, TParameterType inData, int extraTimeout = 0)
			where TReturnType : new()
		{
			return Fetch<TReturnType, TParameterType>(location, inData, new object[] {}, extraTimeout);
		}

		/// <summary>
		/// Each header object contributes its properties by name and string value. For example,
		/// "post:devices/list" sends POST to devices/list with inData as the JSON body.
		/// </summary>
		public TReturnType Fetch<TReturnType, TParameterType>(string location, TParameterType inData, object[] headers,
			int extraTimeout = 0) where TReturnType : new()
		{
			GetMethodAndPath(location, out var method, out var path);
			var headerDict = new HttpHeaderDictionary();

			if (headers != null && headers.Length >= 0)
			{
				foreach (var header in headers)
				{
					AddPropertiesToHeaders(headerDict, header);
				}
			}

			if (AcceptHeader != null)
			{
				AddPropertiesToHeaders(headerDict, AcceptHeader);
			}

			// A connection kept from an earlier call counts as existing. Its first failure
			// re-resolves the IPs and retries from the start instead of skipping an address.
			var existingConnection = true;

			if (_restConnection == null)
			{
				_rest.ResolveIps();
				existingConnection = false;
			}

			RestBase.JsonRestResult<TReturnType> result = null;
			while (_rest.HasMoreIps())
			{
				try
				{
					if (_restConnection == null)
					{
						_restConnection = _rest.CreateRest(_caCertificate, _spa);
					}

					result = _restConnection.Request<TReturnType>(method, path, inData, headerDict, extraTimeout);
				}
				catch (FormatException e)
				{
					// A FormatException raised during the request ends the loop at once as an
					// IOException, and the current connection is kept.
					Log.Debug($"Incorrect format received on request. Exception: {e.Message}");
					throw new IOException("Not a valid controller.", e); // No retry
				}
				catch (Exception e) when (e is IOException || (e is HttpException http && http.StatusCode >= HttpResponseCode.ServerInternalError))
				{
					// Only an IOException, or an HttpException with a status at or above
					// ServerInternalError, reaches here; a 4xx HttpException and other errors
					// propagate and keep the connection.
					_restConnection?.Dispose();
					_restConnection = null;

					if (existingConnection)
					{
						Log.Info("Existing REST connection lost. Reconnecting.");
						_rest.ResolveIps();
						existingConnection = false; // give it one more try
					}
					else
					{
						Log.Info($"REST connection could not be established. '{e.Message}'. Will try the next IP address.");
						_rest.NextIp();
						if (!_rest.HasMoreIps())
						{
							throw;
						}
					}

					continue;
				}

				break;
			}

			// result is still null only when no IPs were left before the loop ran.
			if (result == null)
			{
				throw new IOException(DisplayMessages.CouldNotEstablishConnection);
			}

			return result.JsonObject;
		}

		/// <summary>
		/// Splits at the first colon: "get:status/info" becomes GET and "status/info". A location
		/// with no colon throws FormatException, and because this runs before the retry loop, Fetch
		/// does not convert it.
		/// </summary>
		private static void GetMethodAndPath(string location, out HttpMethod method, out string path)
		{
			var colonIndex = location.IndexOf(':');
			if (colonIndex == -1)
			{
				throw new FormatException($"Must have a REST method in the location (method:path). '{location}'");
			}

			var methodName = location.Substring(0, colonIndex).ToUpper();
			method = HttpRequestReader.MethodFromString(methodName);
			path = location.Substring(colonIndex + 1);
		}

		/// <summary>
		/// GetRuntimeProperties includes non-public properties, so an anonymous object such as new
		/// { Authorization = "x" } adds one header. A property whose value is null throws
		/// NullReferenceException at ToString.
		/// </summary>
		private static void AddPropertiesToHeaders(HttpHeaderDictionary headers, object header)
		{
			var properties = header.GetType().GetRuntimeProperties();

			foreach (var property in properties)
			{
				headers.Add(property.Name, property.GetValue(header).ToString());
			}
		}
	}
}
