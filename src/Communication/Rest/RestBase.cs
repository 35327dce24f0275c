/*
 * Wraps an HttpConnection as a JSON client. Post, Get and Delete all hand off to Request, which
 * serializes any body to UTF-8 JSON, combines fixed Accept, Accept-Charset and User-Agent headers
 * with the caller's, sends the call, logs how long it took and deserializes the response body into
 * the requested contract type. This object owns the connection and disposes it in Dispose.
 */
#region

using System;
using System.Text;
using Shared.Base.Types;
using Shared.Debug;
using Shared.Http;
using Shared.Http.Header;
using Shared.Utility.Json;
using Shared.Utility.Version;

#endregion

namespace Shared.Communication.Rest
{
    public class RestBase : IDisposable
    {
        #region Public Properties

        /// <summary>
        /// Pairs a response code with the deserialized body; JsonObject holds the type's default
        /// when the response body was empty.
        /// </summary>
        public class JsonRestResult<TContractType>
        {
            public RestResponseCode ResponseCode { get; set; }

            public TContractType JsonObject { get; set; }
        }

        #endregion

        #region Private Data Attributes

        private readonly HttpConnection _http;
        /// <summary>
        /// Sent as the content type on every request, including GET, whose body is then zero bytes.
        /// </summary>
        private readonly HttpMimeType _contentType = new HttpMimeType("application/json; charset=utf-8");
        private readonly string _clientVersion;

        #endregion

        #region Public Functions

        public RestBase(HttpConnection connection)
        {
            _http = connection;
            // Null when no current application version is found; interpolation then leaves the
            // User-Agent ending in a bare slash.
            _clientVersion = ApplicationVersion.Current()?.Version;
        }

        public void Dispose()
        {
			_http.Dispose();
        }

        public JsonRestResult<TContractType> Post<TContractType>(string location, object postData, HttpHeaderDictionary headers, TimeSpan timeout)
        {
	        return Request<TContractType>(HttpMethod.Post, location, postData, headers);
        }

        public JsonRestResult<TContractType> Get<TContractType>(string location, HttpHeaderDictionary headers, TimeSpan timeout)
        {
	        return Request<TContractType>(HttpMethod.Get, location, null, headers);
        }

        public JsonRestResult<TContractType> Delete<TContractType>(string location, object postData, HttpHeaderDictionary headers, TimeSpan timeout)
        {
	        return Request<TContractType>(HttpMethod.Delete, location, postData, headers);
        }

        /// <summary>
        /// dictionary must be non-null, since its Headers are enumerated. A null postData sends an
        /// empty byte body rather than the JSON text null.
        /// </summary>
        public JsonRestResult<TContractType> Request<TContractType>(HttpMethod method, string location, object postData, HttpHeaderDictionary dictionary, int extraTimeout = 0)
        {
            var json = string.Empty;

            var uri = new HttpUri(location);
            if (postData != null)
            {
                json = Serializer.ToJson(postData);
            }
            var content = Encoding.UTF8.GetBytes(json);

            var headers = new HttpHeaderDictionary();

            headers.Add("Accept", "application/json");
            headers.Add("Accept-Charset", "utf-8");
            headers.Add("User-Agent", $"EvsaTixClient/{_clientVersion}");

            // Caller headers are added after the defaults, so HttpHeaderDictionary.Add decides
            // what happens when a name such as Accept is repeated.
            foreach (var header in dictionary.Headers)
            {
                headers.Add(header.Key, header.Value);
            }

            var timing = new Timing();
            var result = _http.Request(method, uri, _contentType, content, headers, extraTimeout);
            timing.Stop();

            Log.Debug($"{_http.Hostname} {uri} time:{timing.DiffString()}");

            // An empty body yields default(TContractType), which is null for reference types,
            // instead of being passed to the serializer.
            var responseContract = result.Body.Length == 0
                ? default(TContractType)
                : Serializer.ToObject<TContractType>(result.Body);

            // ResponseCode is set to Success whenever _http.Request returns.
            return new JsonRestResult<TContractType>
            {
                JsonObject = responseContract,
                ResponseCode = RestResponseCode.Success
            };
        }
        #endregion
    }
}
