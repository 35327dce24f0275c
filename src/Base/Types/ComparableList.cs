using System.Collections.Generic;
using System.Linq;

namespace Shared.Base.Types
{
    /// <summary>
    /// A list of strings that equals another with the same items in the same order, so collected
    /// claims can be compared with the ones sent before.
    /// </summary>
    public class ComparableList : List<string>
    {
        public ComparableList(List<string> items) : base(items)
        {
        }

        public override bool Equals(object obj)
        {
            return obj is ComparableList other && this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            return this.Aggregate(17, (hash, item) => hash * 31 + (item?.GetHashCode() ?? 0));
        }
    }
}
