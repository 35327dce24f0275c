using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    /// <summary>
    /// The user abandoned the app they picked; it carries no id.
    /// </summary>
    [DataContract]
    public class AppCanceledContract
    {
    }
}
