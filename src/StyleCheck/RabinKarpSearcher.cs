using System.Collections.Generic;
using System.Linq;

namespace talnelor.StyleCheck
{
    /// <summary>
    /// Finds where any of a set of needles, each windowLength long, starts in a text, by rolling a
    /// hash over the text and comparing only where a needle has the same hash.
    /// </summary>
    public class RabinKarpSearcher<T>
    {
        private readonly uint windowLength;
        private readonly IRollingHashFunction<T> hashFunction;
        private readonly List<IList<T>> needles;
        private Dictionary<uint, List<IList<T>>> bloomFilter;

        public RabinKarpSearcher(uint windowLength, IRollingHashFunction<T> hashFunction)
        {
            this.windowLength = windowLength;
            this.hashFunction = hashFunction;
            this.needles = new List<IList<T>>();
            this.bloomFilter = new Dictionary<uint, List<IList<T>>>();
        }

        public void ClearNeedles()
        {
            needles.Clear();
            bloomFilter.Clear();
        }

        public void AddNeedles(IEnumerable<IList<T>> newNeedles)
        {
            needles.AddRange(newNeedles);
        }

        /// <summary>
        /// Hashes the needles added so far; Search finds only needles hashed here.
        /// </summary>
        public void UpdateBloomFilter()
        {
            bloomFilter = new Dictionary<uint, List<IList<T>>>();
            foreach (var needle in needles)
            {
                uint hash = hashFunction.Initialize(needle);
                if (!bloomFilter.ContainsKey(hash))
                {
                    bloomFilter[hash] = new List<IList<T>>();
                }
                bloomFilter[hash].Add(needle);
            }
        }

        /// <summary>
        /// Yields, in ascending order, each index of text where a needle starts.
        /// </summary>
        public IEnumerable<int> Search(IList<T> text)
        {
            int window = (int)windowLength;
            if (text.Count < window || bloomFilter.Count == 0)
            {
                yield break;
            }

            uint hash = hashFunction.Initialize(text.Take(window).ToList());
            for (int i = 0; ; i++)
            {
                List<IList<T>> candidates;
                if (bloomFilter.TryGetValue(hash, out candidates) && candidates.Any(needle => MatchesAt(text, i, needle)))
                {
                    yield return i;
                }

                if (i + window >= text.Count)
                {
                    break;
                }

                if (window > 0)
                {
                    hash = hashFunction.Roll(hash, text[i], text[i + window]);
                }
            }
        }

        private bool MatchesAt(IList<T> text, int index, IList<T> needle)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int j = 0; j < needle.Count; j++)
            {
                if (!comparer.Equals(text[index + j], needle[j]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
