using System;
using System.Collections.Generic;

namespace talnelor
{
    public static class CollectionHelpers
    {
        /// <summary>
        /// Returns a new list holding block applied to each element of array, in order.
        /// </summary>
        public static List<TOut> MappedArrayUsingBlock<TIn, TOut>(this List<TIn> array, Func<TIn, TOut> block)
        {
            var results = new List<TOut>(array.Count);

            foreach (var item in array)
            {
                results.Add(block(item));
            }

            return results;
        }
    }
}
