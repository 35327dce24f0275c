using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The name of the identity provider the user picked.
    /// </summary>
    [DataContract]
    public class SetIdentityProviderContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
