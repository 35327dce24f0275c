using System;
using Shared.Communication.Rest.Server.Factory.Interfaces;
using Shared.Http;
using Shared.Http.Header;

namespace Shared.Communication.Rest.Server
{
    /// <summary>
    /// Runs a received request against a REST service: a body of a content type the executor does
    /// not accept is refused with 415, the body is read into the contract the service names, and a
    /// request without a body reaches the service only if null contracts are allowed (400
    /// otherwise). A body that does not parse raises the parser's exception.
    /// </summary>
    public abstract class ServerExecutor
    {
        protected abstract string ContentType { get; }

        protected abstract bool AllowNullContract { get; }

        protected IRestServerService Service { get; set; }

        protected abstract object CreateContract(HttpRequest request, Type contractType);

        protected abstract bool IsInvalidContentType(string contentType);

        public HttpResponse Execute(HttpRequest request)
        {
            object contract = null;
            if (!string.IsNullOrEmpty(request.Body))
            {
                // The content type describes the body, so a request without one is not checked.
                if (IsInvalidContentType(request.Headers.Get("Content-Type") ?? string.Empty))
                {
                    return Refuse(415, "Unsupported Media Type", $"Expected content type '{ContentType}'.");
                }

                contract = CreateContract(request, Service.ContractType(request));
            }

            if (contract == null && !AllowNullContract)
            {
                return Refuse(400, "Bad Request", "A request body is required.");
            }

            return Service.Execute(request, contract);
        }

        private static HttpResponse Refuse(int code, string reason, string body)
        {
            return new HttpResponse(new HttpHeaderDictionary(), new HttpResponseCode(code), reason, body);
        }
    }
}
