using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    /// <summary>
    /// A screen for the Empower interface; View names it, and a screen with no data, as the
    /// disconnecting one, is only this.
    /// </summary>
    [DataContract]
    public class ViewContract
    {
        [DataMember(Name = "view")]
        public string View { get; set; }
    }
}
