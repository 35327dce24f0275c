using System;

namespace Shared.Utility
{
    /// <summary>
    /// Shuffles an array in place with a Fisher-Yates pass.
    /// </summary>
    public static class Randomizer
    {
        public static void Randomize<T>(T[] items)
        {
            var rand = new Random();

            for (var i = items.Length; i > 1; i--)
            {
                var n = i - 1;
                // j ranges over 0..i-1, so an element may stay where it is. For length 3: i=3
                // swaps index 2 with one of 0..2, then i=2 swaps index 1 with 0 or 1.
                var j = rand.Next(i);
                var item = items[j];
                items[j] = items[n];
                items[n] = item;
            }
        }
    }
}
