using System;
using Shared.Http;

namespace Shared.Communication.Rest.Server.Factory.Interfaces
{
    /// <summary>
    /// The service behind a REST server executor: it names the contract a request's body is read
    /// into, then answers the request with that contract (null for a request without a body).
    /// </summary>
    public interface IRestServerService
    {
        Type ContractType(HttpRequest request);

        HttpResponse Execute(HttpRequest request, object contract);
    }
}
