/*
 * Server-side executor that parses JSON request bodies into whatever contract type the base
 * ServerExecutor asks for. It allows a null contract and rejects requests whose content type is
 * not UTF-8 JSON.
 */
#region

using Shared.Communication.Rest.Server.Factory.Interfaces;
using Shared.Http;
using Shared.Http.Server.Interfaces;
using Shared.Utility.Json;

#endregion

namespace Shared.Communication.Rest.Server
{
	public class JsonRestServerExecutor : ServerExecutor, IHttpExecutor
	{
		#region IServerExecutor

		protected override string ContentType => "application/json; charset=utf-8";

		protected override bool AllowNullContract => true;

		#endregion

		public JsonRestServerExecutor(IRestServerService service)
		{
			Service = service;
		}

		protected override object CreateContract(HttpRequest request, System.Type contractType)
		{
			return Serializer.ToObjectFromType(request.Body, contractType);
		}

		/// <summary>
		/// Returns true to reject. "application/json" on its own passes because the charset
		/// defaults to utf-8, and "application/json;charset=utf-8" passes after trimming; both
		/// comparisons are exact and case-sensitive.
		/// </summary>
		protected override bool IsInvalidContentType(string contentType)
		{
			var contentTypeParts = contentType.Split(';');
			var charset = "charset=utf-8";

			if (contentTypeParts.Length > 1)
				charset = contentTypeParts[1].Trim();

			return contentTypeParts[0] != "application/json" || charset != "charset=utf-8";
		}
	}
}
