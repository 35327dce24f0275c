using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The user's approval; it carries nothing but the fact.
    /// </summary>
    [DataContract]
    public class VerifyUserApprovalContract
    {
    }
}
