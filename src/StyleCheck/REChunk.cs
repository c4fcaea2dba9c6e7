using System.Collections.Generic;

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
        /// An existing set at the index is extended in place; otherwise the source set itself is
        /// stored, so the two maps then share that HashSet instance.
        /// </summary>
        public static void REMergeReferenceMapAtIndex<T>(SortedDictionary<int, HashSet<T>> destination, int idx, HashSet<T> values)
        {
            if (destination.ContainsKey(idx))
            {
                destination[idx].UnionWith(values);
            }
            else
            {
                destination[idx] = values;
            }
        }

        /// <summary>
        /// Each source offset is moved by its own delta from deltaDic, or kept as is if it has no
        /// entry.
        /// </summary>
        public static void REMergeReferenceMap<T>(SortedDictionary<int, HashSet<T>> destination, SortedDictionary<int, HashSet<T>> source, Dictionary<int, int> deltaDic)
        {
            if (source.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<int, HashSet<T>> entry in source)
            {
                int delta = 0;
                if (deltaDic.ContainsKey(entry.Key))
                {
                    delta = deltaDic[entry.Key];
                }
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
                // The copy constructors copy the outer maps but still share the inner HashSets
                // with a, so a later in-place UnionWith can change a's data as well.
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
        /// list makes the whole result empty, and an empty outer list gives an empty list.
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

            return new List<REChunk>();
        }
    }
}
