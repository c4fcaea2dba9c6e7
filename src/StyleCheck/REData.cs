/*
 * Carries the side information for one expanded chunk of text: what each numbered or named group
 * produced and, keyed by character offset, the back references, anchors and token indexes found
 * there. The offset maps are sorted, so the enumerators visit offsets in ascending order, and a
 * block that returns true stops the walk at once.
 */
using System;
using System.Collections.Generic;

namespace talnelor.StyleCheck
{
    public class REData
    {
        /// <summary>
        /// Maps a group number to the chunk that group produced, which
        /// BackReferenceContentsWithNumber returns for splicing.
        /// </summary>
        public Dictionary<int, REChunk> GroupContentsMap { get; set; }
        /// <summary>
        /// Maps an offset in the chunk's string to the group numbers referenced there; several
        /// references can share one offset.
        /// </summary>
        public SortedDictionary<int, HashSet<int>> BackReferencesMap { get; set; }

        public Dictionary<string, REChunk> NamedGroupContentsMap { get; set; }
        public SortedDictionary<int, HashSet<string>> NamedBackReferencesMap { get; set; }

        /// <summary>
        /// Anchors are stored as their int values and cast back to REAnchor when enumerated.
        /// </summary>
        public SortedDictionary<int, HashSet<int>> AnchorsMap { get; set; }

        public SortedDictionary<int, HashSet<int>> TokensMap { get; set; }

        /// <summary>
        /// Every map starts empty, so a new instance can be read and merged without null checks.
        /// </summary>
        public REData()
        {
            GroupContentsMap = new Dictionary<int, REChunk>();
            BackReferencesMap = new SortedDictionary<int, HashSet<int>>();
            NamedGroupContentsMap = new Dictionary<string, REChunk>();
            NamedBackReferencesMap = new SortedDictionary<int, HashSet<string>>();
            AnchorsMap = new SortedDictionary<int, HashSet<int>>();
            TokensMap = new SortedDictionary<int, HashSet<int>>();
        }

        /// <summary>
        /// Returns null for a group number that was never recorded, and the expansion then leaves
        /// that reference unfilled.
        /// </summary>
        public REChunk BackReferenceContentsWithNumber(int idx)
        {
            if (!GroupContentsMap.ContainsKey(idx))
            {
                return null;
            }
            return GroupContentsMap[idx];
        }

        public REChunk BackReferenceContentsWithName(string name)
        {
            if (!NamedGroupContentsMap.ContainsKey(name))
            {
                return null;
            }
            return NamedGroupContentsMap[name];
        }

        /// <summary>
        /// The block gets the group number and its offset. Within one offset, the numbers come in
        /// HashSet order, which is not fixed.
        /// </summary>
        public void EnumerateBackReferencesUsingBlock(Func<int, int, bool> block)
        {
            bool stop = false;
            foreach (KeyValuePair<int, HashSet<int>> entry in BackReferencesMap)
            {
                foreach (int number in entry.Value)
                {
                    stop = block(number, entry.Key);
                    // Returning true ends the inner loop, and the check after it ends the outer
                    // loop, so no further offset is visited.
                    if (stop)
                    {
                        break;
                    }
                }
                if (stop)
                {
                    break;
                }
            }
        }

        public void EnumerateNamedBackReferencesUsingBlock(Func<string, int, bool> block)
        {
            bool stop = false;
            foreach (KeyValuePair<int, HashSet<string>> entry in NamedBackReferencesMap)
            {
                foreach (string name in entry.Value)
                {
                    stop = block(name, entry.Key);
                    if (stop)
                    {
                        break;
                    }
                }
                if (stop)
                {
                    break;
                }
            }
        }

        public void EnumerateAnchorsUsingBlock(Func<REAnchor, int, bool> block)
        {
            bool stop = false;
            foreach (KeyValuePair<int, HashSet<int>> entry in AnchorsMap)
            {
                foreach (int anchor in entry.Value)
                {
                    stop = block((REAnchor)anchor, entry.Key);
                    if (stop)
                    {
                        break;
                    }
                }
                if (stop)
                {
                    break;
                }
            }
        }

        public void EnumerateTokenIndexesUsingBlock(Func<int, int, bool> block)
        {
            bool stop = false;
            foreach (KeyValuePair<int, HashSet<int>> entry in TokensMap)
            {
                foreach (int index in entry.Value)
                {
                    stop = block(index, entry.Key);
                    if (stop)
                    {
                        break;
                    }
                }
                if (stop)
                {
                    break;
                }
            }
        }

    }
}
