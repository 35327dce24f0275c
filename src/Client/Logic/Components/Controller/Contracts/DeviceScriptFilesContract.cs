/*
 * Wraps the list of device script files that arrives under the "data" key.
 */
using Shared.Extensions;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [CollectionDataContract]
    public class DeviceScriptFilesContract
    {
        [DataMember(Name = "data")]
        public List<DeviceScriptFileContract> Data { get; set; }

        /// <summary>
        /// Shows only the list, rendered by the ToArrayString extension.
        /// </summary>
        public override string ToString() => $"Data: {Data.ToArrayString()}";
    }
}
