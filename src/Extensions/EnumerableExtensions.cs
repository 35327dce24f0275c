using System;
using System.Collections.Generic;

namespace Shared.Extensions
{
    /// <summary>
    /// Formats collections for the log.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items' texts joined by ", "; throws ArgumentNullException for a null collection.
        /// </summary>
        public static string ToArrayString<T>(this IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            return string.Join(", ", items);
        }
    }
}
