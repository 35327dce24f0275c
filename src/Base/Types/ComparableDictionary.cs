using System.Collections.Generic;
using System.Linq;

namespace Shared.Base.Types
{
    /// <summary>
    /// A dictionary that equals another with the same keys and equal values, so collected claims
    /// can be compared with the ones sent before.
    /// </summary>
    public class ComparableDictionary : Dictionary<string, object>
    {
        public ComparableDictionary(Dictionary<string, object> items) : base(items)
        {
        }

        public override bool Equals(object obj)
        {
            return obj is ComparableDictionary other && Count == other.Count &&
                   this.All(pair => other.TryGetValue(pair.Key, out var value) && Equals(pair.Value, value));
        }

        public override int GetHashCode()
        {
            return Keys.Aggregate(Count, (hash, key) => hash ^ key.GetHashCode());
        }
    }
}
