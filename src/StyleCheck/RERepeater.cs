/*
 * Expands a repeated node into every string from Min copies up to the capped maximum number of
 * copies. The node's results are placed Min times as required slots, then once for each extra
 * allowed copy as an optional slot that also offers an empty chunk. REChunk.RECombine takes the
 * product of these slots, and duplicates by text are dropped.
 */
using System;
using System.Collections.Generic;

namespace talnelor.StyleCheck
{
    public class RERepeater : RENode
    {
        /// <summary>
        /// Upper bound used for '+', '*', "{n,}" and any larger Max; Min itself is not capped.
        /// </summary>
        public const int RERepeaterMax = 10;

        public RENode Node { get; set; }

        public int Min { get; }

        public int Max { get; }

        public RERepeater(RENode _node, int _min, int _max)
        {
            Node = _node;
            Min = _min;
            Max = _max;
        }

        public RERepeater(RENode _node, string range)
        {
            Node = _node;
            string[] ranges = range.Split(',');
            if (ranges.Length == 1)
            {
                // Convert.ToInt32 throws on text that is not a number, so "{a}" fails here.
                int value = Convert.ToInt32(ranges[0]);
                Min = value;
                Max = value;
            }
            else if (ranges.Length == 2)
            {
                Min = Convert.ToInt32(ranges[0]);

                // "{2,}" has no upper bound and is capped like '+' and '*'.
                Max = ranges[1].Length > 0 ? Convert.ToInt32(ranges[1]) : RERepeaterMax;
            }
            else
            {
                // Anything else, such as "1,2,3", falls back to exactly one copy.
                Min = Max = 1;
            }
        }

        public static RERepeater Once(RENode _node)
        {
            return new RERepeater(_node, 1, 1);
        }

        public static RERepeater Plus(RENode _node)
        {
            return new RERepeater(_node, 1, RERepeaterMax);
        }

        public static RERepeater Star(RENode _node)
        {
            return new RERepeater(_node, 0, RERepeaterMax);
        }

        public static RERepeater QuestionMark(RENode _node)
        {
            return new RERepeater(_node, 0, 1);
        }

        List<REChunk> RENode.Results
        {
            get
            {
                List<List<REChunk>> result = new List<List<REChunk>>();

                if (Min == 0)
                {
                    List<REChunk> empty = new List<REChunk>();
                    empty.Add(new REChunk());
                    result.Add(empty);
                }

                // Node.Results is read again for each slot, so every slot holds its own chunk
                // objects.
                for (int i = 0; i < Min; i++)
                {
                    result.Add(Node.Results);
                }

                // For "a{1,3}" the lists are [a], ["",a] and ["",a], giving a, aa, aa and aaa
                // before duplicates are removed. If Max is below Min, as in {3,1}, there are no
                // optional slots and exactly Min copies result.
                int maxRep = Math.Min(RERepeaterMax, Max);
                if (maxRep > Min)
                {
                    for (int i = 0; i < maxRep - Min; i++)
                    {
                        List<REChunk> optional = new List<REChunk>();

                        optional.Add(new REChunk());
                        optional.AddRange(Node.Results);
                        result.Add(optional);
                    }
                }

                List<REChunk> cResults = REChunk.RECombine(result);

                SortedSet<string> uniqueArray = new SortedSet<string>();
                List<REChunk> resArray = new List<REChunk>();

                // The first chunk for each string is kept, and later ones with the same text are
                // dropped even if their data, such as anchors, differ.
                foreach (REChunk res in cResults)
                {
                    if (!uniqueArray.Contains(res.String))
                    {
                        uniqueArray.Add(res.String);
                        resArray.Add(res);
                    }
                }

                return resArray;
            }
        }
    }
}
