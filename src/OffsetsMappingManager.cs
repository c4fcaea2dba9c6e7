/*
 * Maps an index in source text to the matching index in substituted text. Each OffsetMapping
 * records a span at Offset whose OriginalLength characters were replaced by SubstitutionLength
 * characters. TranslateIndex walks Mappings in list order, adding the length change of every
 * mapping that starts before the index, and stops at the first one that does not, so the list must
 * be sorted by Offset.
 */
using System;
using System.Collections.Generic;

namespace talnelor
{
    public class OffsetMapping
    {
        public int Offset { get; set; }
        public int OriginalLength { get; set; }
        public int SubstitutionLength { get; set; }


        private List<OffsetMapping> childMappings;

        public List<OffsetMapping> ChildMappings { get { return childMappings; } }

        public OffsetMapping()
        {
            childMappings = new List<OffsetMapping>();
        }

        /// <summary>
        /// Length change of the substitution; for example, 3 characters replaced by 10 gives +7,
        /// and 10 replaced by 3 gives -7.
        /// </summary>
        public int GetTotalLength() { return SubstitutionLength - OriginalLength; }
    }


    public class OffsetsMappingManager
    {        
        List<OffsetMapping> mappings;
        public List<OffsetMapping> Mappings { get { return mappings; } }

        public OffsetsMappingManager()
        {            
            mappings = new List<OffsetMapping>();
        }

        /// <summary>
        /// mapping按照offset排序，依次消除每个mapping影响的长度
        /// </summary>
        public int TranslateIndex(int sourceIndex)
        {
            int ret = 0;

            for (int i = 0; i < mappings.Count; i++)
            {
                OffsetMapping mapping = mappings[i];

                // Example: mappings at offsets 2 (+7) and 20 (-1) with sourceIndex 10 give ret 7
                // after the first, then return 17 at the second. A mapping at exactly sourceIndex
                // is not counted.
                if (mapping.Offset >= sourceIndex)
                {
                    return sourceIndex + ret;
                }

                ret += mapping.GetTotalLength();
            }

            // Computed in long so that a grown text does not overflow past int.MaxValue.
            return (int)Math.Min((long)sourceIndex + ret, int.MaxValue);
        }

        public void Clear()
        {
            mappings.Clear();
        }
    }
}
