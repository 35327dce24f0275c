using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// Data signed with a certificate, for a certificate sign-in. No provider kind here signs
    /// anything, so none is ever filled and its fields are not declared.
    /// </summary>
    [DataContract]
    public class SignedData
    {
    }
}
