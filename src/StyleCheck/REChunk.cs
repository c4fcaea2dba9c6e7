using System.Collections.Generic;
using System.Linq;

namespace talnelor.StyleCheck
{
    /// <summary>
    /// One expanded alternative: literal text plus the reference data whose offsets point into that
    /// text.
    /// </summary>
    public class REChunk
    {
        protected REData data;

        public string String { get; set; }

        public REData Data
        {
            get
            {
                // Data is created lazily when read; DataIfExists lets merging tell "no data" apart
                // from "empty data" without allocating.
                if (data == null)
                {
                    data = new REData();
                }
                return data;
            }
            set
            {
                data = value;
            }
        }

        public REData DataIfExists
        {
            get
            {
                return data;
            }
        }

        public REChunk()
        {
            String = string.Empty;
        }

        static REChunk Empty()
        {
            return new REChunk();
        }

        public REChunk(string str)
        {
            String = str;
        }

        /// <summary>
        /// The set at the index is replaced by a new one holding both, so a set that other chunks
        /// share is never changed in place.
        /// </summary>
        public static void REMergeReferenceMapAtIndex<T>(SortedDictionary<int, HashSet<T>> destination, int idx, HashSet<T> values)
        {
            if (destination.ContainsKey(idx))
            {
                destination[idx] = new HashSet<T>(destination[idx]);
                destination[idx].UnionWith(values);
            }
            else
            {
                destination[idx] = new HashSet<T>(values);
            }
        }

        /// <summary>
        /// deltaDic maps an insertion offset to the length inserted there; each source offset is
        /// moved by the lengths inserted at or before it.
        /// </summary>
        public static void REMergeReferenceMap<T>(SortedDictionary<int, HashSet<T>> destination, SortedDictionary<int, HashSet<T>> source, Dictionary<int, int> deltaDic)
        {
            if (source.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<int, HashSet<T>> entry in source)
            {
                int delta = deltaDic.Where(d => d.Key <= entry.Key).Sum(d => d.Value);
                REMergeReferenceMapAtIndex(destination, delta + entry.Key, entry.Value);
            }
        }

        public static void REMergeReferenceMap<T>(SortedDictionary<int, HashSet<T>> destination, SortedDictionary<int, HashSet<T>> source, int offset)
        {
            if (source.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<int, HashSet<T>> entry in source)
            {
                REMergeReferenceMapAtIndex(destination, offset + entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// b's offsets move by a's length: with a "ab" and b holding an anchor at 0, the result
        /// "ab…" holds it at 2.
        /// </summary>
        public static REChunk REConcatAndMergeData(REChunk a, REChunk b)
        {
            REChunk concat = new REChunk(a.String + b.String);
            REData mergedData = new REData();

            // start with dest as a's data
            REData aData = a.DataIfExists;
            if (aData != null)
            {
                // The copy constructors copy the outer maps and share the inner HashSets with a;
                // merging replaces a set rather than changing it, so a's data stays as it is.
                mergedData.GroupContentsMap = new Dictionary<int, REChunk>(aData.GroupContentsMap);
                mergedData.BackReferencesMap = new SortedDictionary<int, HashSet<int>>(aData.BackReferencesMap);
                mergedData.NamedGroupContentsMap = new Dictionary<string, REChunk>(aData.NamedGroupContentsMap);
                mergedData.NamedBackReferencesMap = new SortedDictionary<int, HashSet<string>>(aData.NamedBackReferencesMap);
                mergedData.AnchorsMap = new SortedDictionary<int, HashSet<int>>(aData.AnchorsMap);
                mergedData.TokensMap = new SortedDictionary<int, HashSet<int>>(aData.TokensMap);
            }

            // merge b data, if any
            REData bData = b.DataIfExists;
            if (bData != null)
            {
                int aLength = a.String.Length;

                foreach (KeyValuePair<int, REChunk> entry in bData.GroupContentsMap)
                {
                    // For a group number or name present in both, a's content is kept.
                    if (!mergedData.GroupContentsMap.ContainsKey(entry.Key))
                        mergedData.GroupContentsMap[entry.Key] = entry.Value;
                }

                REMergeReferenceMap(mergedData.BackReferencesMap, bData.BackReferencesMap, aLength);

                foreach (KeyValuePair<string, REChunk> entry in bData.NamedGroupContentsMap)
                {
                    if (!mergedData.NamedGroupContentsMap.ContainsKey(entry.Key))
                        mergedData.NamedGroupContentsMap[entry.Key] = entry.Value;
                }

                REMergeReferenceMap(mergedData.NamedBackReferencesMap, bData.NamedBackReferencesMap, aLength);

                REMergeReferenceMap(mergedData.AnchorsMap, bData.AnchorsMap, aLength);

                REMergeReferenceMap(mergedData.TokensMap, bData.TokensMap, aLength);
            }

            concat.data = mergedData;

            return concat;
        }

        /// <summary>
        /// Cartesian product in order: [["a","b"],["c","d"]] gives ac, ad, bc, bd. An empty inner
        /// list makes the whole result empty, and an empty outer list (an empty sequence) gives
        /// one empty chunk.
        /// </summary>
        public static List<REChunk> RECombine(List<List<REChunk>> array)
        {
            if (array.Count > 0)
            {
                // With a single inner list, that same list instance is returned rather than a
                // copy.
                List<REChunk> result = array[0];
                if (array.Count > 1)
                {
                    foreach (List<REChunk> subarray in array.GetRange(1, array.Count - 1))
                    {
                        List<REChunk> ar = new List<REChunk>();
                        foreach (REChunk res in result)
                        {
                            foreach (REChunk sub in subarray)
                            {
                                ar.Add(REConcatAndMergeData(res, sub));
                            }
                        }
                        result = ar;
                    }
                }
                return result;
            }

            return new List<REChunk>() { new REChunk() };
        }
    }
}
