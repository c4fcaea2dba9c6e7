using System;
using System.Collections.Generic;
using System.Linq;

namespace talnelor.StyleCheck
{
    public class IARegexHelpers
    {
        /// <summary>
        /// Records the length inserted at an original offset; REMergeReferenceMap then moves every
        /// offset at or after it by that length. For example, the range 2..5 moves offsets from 2
        /// on by 3.
        /// </summary>
        public static void REUpdateDeltaMap(Dictionary<int, int> deltaMap, int totalDelta, Range<int> insertedRange)
        {
            int length = insertedRange.Maximum - insertedRange.Minimum;
            deltaMap[insertedRange.Minimum] = (deltaMap.ContainsKey(insertedRange.Minimum) ? deltaMap[insertedRange.Minimum] : 0) + length;
        }

        public static List<REChunk> REExpandNodes(List<RENode> array)
        {
            // Expands nodes into chunks, then splices back-reference text into each chunk at the
            // recorded offsets.
            return CollectionHelpers.MappedArrayUsingBlock(REChunk.RECombine(CollectionHelpers.MappedArrayUsingBlock(array, new Func<RENode, List<REChunk>>((RENode node) =>
            {
                return node.Results;
            }))), new Func<REChunk, REChunk>((REChunk chunk) =>
            {
                // start a theoretically new string
                // the string starts out the same as the one in the chunk
                string stringM = chunk.String;
                int delta = 0;

                // identical operations for this
                REData dataM = new REData();

                Dictionary<int, int> deltaMap = new Dictionary<int, int>();

                // add back references to the string and update
                // the maps
                chunk.Data.EnumerateBackReferencesUsingBlock((backReferenceNumber, location) =>
                {
                    REChunk replacement = chunk.Data.BackReferenceContentsWithNumber(backReferenceNumber);
                    if (replacement != null)
                    {
                        // Insertion uses the offset plus the text already inserted, which relies
                        // on the references being enumerated in ascending order.
                        stringM = stringM.Insert(location + delta, replacement.String);

                        Range<int> range = new Range<int>(location, location + replacement.String.Length);

                        IARegexHelpers.REUpdateDeltaMap(deltaMap, delta, range);

                        delta += range.Maximum - range.Minimum;
                    }

                    return false;
                });

                // Named references are spliced after all numbered ones, each moved only by the text
                // inserted at or before its own offset.
                chunk.Data.EnumerateNamedBackReferencesUsingBlock((backReferenceName, location) =>
                {

                    REChunk replacement = chunk.Data.BackReferenceContentsWithName(backReferenceName);
                    if (replacement != null)
                    {
                        stringM = stringM.Insert(location + deltaMap.Where(d => d.Key <= location).Sum(d => d.Value), replacement.String);

                        Range<int> range = new Range<int>(location, location + replacement.String.Length);

                        IARegexHelpers.REUpdateDeltaMap(deltaMap, delta, range);

                        delta += range.Maximum - range.Minimum;
                    }

                    return false;
                });

                // Anchors and tokens move by the text inserted at or before their offset.
                REChunk.REMergeReferenceMap(dataM.AnchorsMap, chunk.Data.AnchorsMap, deltaMap);

                REChunk.REMergeReferenceMap(dataM.TokensMap, chunk.Data.TokensMap, deltaMap);

                REChunk c = new REChunk(stringM);
                c.Data = dataM;
                return c;
            }));
        }

    }
}
