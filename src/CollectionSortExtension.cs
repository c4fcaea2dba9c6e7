using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace talnelor
{
    public static class CollectionSortExtension
    {
        /// <summary>
        /// Sorts the collection in place by the items' own comparison, moving each item to its place
        /// so that bound views keep their items (and selection) instead of being reset.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
        {
            var sorted = collection.OrderBy(item => item).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = collection.IndexOf(sorted[i]);
                if (oldIndex != i)
                {
                    collection.Move(oldIndex, i);
                }
            }
        }
    }
}
