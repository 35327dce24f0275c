using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The thumbprint of the certificate the user picked.
    /// </summary>
    [DataContract]
    public class LoginCertificateContract
    {
        [DataMember(Name = "thumbprint")]
        public string Thumbprint { get; set; }
    }
}
