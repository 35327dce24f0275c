/*
 * Wraps the list of provider name objects received under "data".
 */
using Shared.Extensions;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [CollectionDataContract]
    public class ProviderNamesContract
    {
        [DataMember(Name = "data")]
        public List<ProviderNameObject> Data { get; set; }

        public override string ToString()
        {
            // Renders only the list, through ToArrayString.
            return $"Data: {Data.ToArrayString()}";
        }
    }
}
