using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// One entitlement inside an entitlement token. Nothing reads its fields yet, so none are
    /// declared; the token's other fields parse without them.
    /// </summary>
    [DataContract]
    public class EntitlementContract
    {
    }
}
