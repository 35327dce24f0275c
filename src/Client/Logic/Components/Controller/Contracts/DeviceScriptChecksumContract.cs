/*
 * Maps the checksum record for one device script: a display name, a file name and two checksum
 * strings, one of them labelled SHA-256.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class DeviceScriptChecksumContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "filename")]
        public string Filename { get; set; }

        [DataMember(Name = "checksum")]
        public string Checksum { get; set; }

        [DataMember(Name = "checksumSha256")]
        public string ChecksumSha256 { get; set; }

        public override string ToString()
        {
            // Lists all four fields for logging.
            return $"Name: {Name}, Filename: {Filename}, Checksum: {Checksum}, ChecksumSha256: {ChecksumSha256}";
        }
    }
}
