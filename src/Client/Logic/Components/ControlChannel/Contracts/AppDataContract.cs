/*
 * Data contract that maps the JSON keys "url" and "colorCode" onto a string and an integer for
 * DataContract serialization.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppDataContract
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "colorCode")]
        public int ColorCode { get; set; }
    }
}
