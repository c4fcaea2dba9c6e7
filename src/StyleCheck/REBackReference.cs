/*
 * Represents a regex backreference, given by number or by name, and reports it as a single result
 * chunk whose data records that reference under key 0 of either the numbered or the named
 * backreference map.
 */
using System.Collections.Generic;

namespace talnelor.StyleCheck
{
    /// <summary>
    ///     Regular expression backreference Node.
    /// </summary>
    public class REBackReference : RENode
    {
        /// <summary>
        /// Builds a new one-chunk list on each read. A positive Number wins over Name. If Number is
        /// not positive and Name is empty, the chunk carries no reference. Example: new
        /// REBackReference(2) gives BackReferencesMap[0] = {2}.
        /// </summary>
        List<REChunk> RENode.Results
        {
            get
            {
                var results = new List<REChunk>();
                var result = new REChunk();
                if (Number > 0)
                {
                    if (!result.Data.BackReferencesMap.ContainsKey(0))
                    {
                        result.Data.BackReferencesMap[0] = new HashSet<int>();
                    }
                    result.Data.BackReferencesMap[0].Add(Number);
                }
                else if (!string.IsNullOrEmpty(Name))
                {
                    if (!result.Data.NamedBackReferencesMap.ContainsKey(0))
                    {
                        result.Data.NamedBackReferencesMap[0] = new HashSet<string>();
                    }
                    result.Data.NamedBackReferencesMap[0].Add(Name);
                }
                results.Add(result);
                return results;
            }
        }

        public int Number { get; set; }
        public string Name { get; set; }
        
        public REBackReference(int number)
        {
            Number = number;
        }
        /// <summary>
        /// Number stays 0 here, so Results takes the named branch.
        /// </summary>
        public REBackReference(string name)
        {
            Name = name;
        }
    }
}
