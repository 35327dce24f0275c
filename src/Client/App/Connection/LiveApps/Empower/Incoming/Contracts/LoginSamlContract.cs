using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// A request to go on with the SAML sign-in; it carries nothing else.
    /// </summary>
    [DataContract]
    public class LoginSamlContract
    {
    }
}
