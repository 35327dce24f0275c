/*
 * Extends the shared REST error body with the lowest and highest API versions the controller
 * supports.
 */
using System.Runtime.Serialization;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    [DataContract]
    public class ControllerErrorContract : RestErrorContract
    {
        [DataMember(Name = "minSupportedVersion")]
        public int MinSupportedVersion { get; set; }

        [DataMember(Name = "maxSupportedVersion")]
        public int MaxSupportedVersion { get; set; }

        /// <summary>
        /// Parses a raw HTTP error body directly into this type through the shared JSON Serializer.
        /// </summary>
        public static ControllerErrorContract TranslateControllerHttpBody(string body) => Serializer.ToObject<ControllerErrorContract>(body);
    }
}
