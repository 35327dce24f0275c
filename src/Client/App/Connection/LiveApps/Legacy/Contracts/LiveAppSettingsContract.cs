/*
 * Carries the two UI settings, auto start and limited UI, under the member names autoStart and
 * limitedUi.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Legacy.Contracts
{
    [DataContract]
    public class LiveAppSettingsContract
    {
        [DataMember(Name = "autoStart")]
        public bool AutoStart;

        [DataMember(Name = "limitedUi")]
        public bool LimitedUi;

        public override string ToString()
        {
            return $"AutoStart: {AutoStart}, LimitedUi: {LimitedUi}";
        }
    }
}
