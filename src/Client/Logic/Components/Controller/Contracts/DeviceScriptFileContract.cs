/*
 * Maps one device script file: its name, its file name and the raw file bytes.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class DeviceScriptFileContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "filename")]
        public string Filename { get; set; }

        [DataMember(Name = "file")]
        public byte[] File { get; set; }

        /// <summary>
        /// Leaves File out, so this string never contains the script bytes.
        /// </summary>
        public override string ToString() => $"Name: {Name}, Filename: {Filename}";
    }
}
