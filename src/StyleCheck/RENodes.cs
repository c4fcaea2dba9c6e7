/*
 * Node types of a parsed pattern, each giving through RENode.Results the list of literal chunks it
 * can produce. Sequences are expanded by taking the Cartesian product of their children's lists
 * with REChunk.RECombine, so a node that yields one empty chunk leaves its neighbours' text
 * unchanged. Zero-width assertions yield an empty chunk whose data marks offset 0, and
 * concatenation moves that mark to where the assertion falls. Groups record each chunk they
 * produce so that back references can later be filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace talnelor.StyleCheck
{
    /// <summary>
    /// Gives one empty chunk, which in a product adds no text and removes no combination.
    /// </summary>
    public class REVoid : RENode
    {

        List<REChunk> RENode.Results
        {
            get
            {
                return new List<REChunk>() { new REChunk() };
            }
        }


    }

    public class RECharacter : RENode
    {
        public string Character { get; set; }
        public RECharacter(string character)
        {
            Character = character;
        }
        List<REChunk> RENode.Results
        {
            get
            {
                // A new chunk is built on every read, so a caller can change its data without
                // affecting other results.
                return new List<REChunk>() { new REChunk(Character) };
            }
        }
    }

    public class RECharacterSet : RENode
    {

        public bool Negated { get; set; }

        public SortedSet<string> Characters { get; set; }

        List<REChunk> RENode.Results
        {
            get
            {
                if (Negated)
                {
                    // stub. too difficult!
                    return new List<REChunk>() { new REChunk() };
                }

                List<REChunk> r = new List<REChunk>();
                // Gives one chunk per member, in the set's sort order. An empty set yields no
                // chunks, which empties any sequence it is part of.
                foreach (string character in Characters)
                {
                    r.Add(new REChunk(character));
                }

                return r;
            }
        }

        public RECharacterSet(SortedSet<string> chars)
        {
            // When the first element in sort order is "^", it is removed from the given set
            // itself, and that same set object is then kept as Characters rather than a copy.
            if (chars.Count > 0 && chars.First() == "^")
            {
                chars.Remove(chars.First());
                Characters = chars;
                Negated = true;
            }
            else
            {
                Characters = chars;
                Negated = false;
            }
        }

        public RECharacterSet(SortedSet<string> chars, bool negated)
        {
            Characters = chars;
            Negated = negated;
        }
    }

    public class REDot : RENode
    {

        List<REChunk> RENode.Results
        {
            get
            {
                return new List<REChunk>();
            }
        }
    }

    public class REAnchorAssertion : RENode
    {
        public REAnchor Anchor { get; set; }

        public REAnchorAssertion(REAnchor anchor)
        {
            Anchor = anchor;
        }

        List<REChunk> RENode.Results
        {
            get
            {
                List<REChunk> result = new List<REChunk>();

                REChunk chunk = new REChunk();
                result.Add(chunk);

                // Offset 0 is the start of this empty chunk. When "ab" is concatenated in front,
                // REConcatAndMergeData moves the anchor to offset 2.
                chunk.Data.AnchorsMap[0] = new HashSet<int>();
                chunk.Data.AnchorsMap[0].Add((int)Anchor);

                return result;
            }
        }
    }

    public class RETokenAssertion : RENode
    {
        public int TokenIndex { get; set; }

        public RETokenAssertion(int tokenIndex)
        {
            TokenIndex = tokenIndex;
        }

        List<REChunk> RENode.Results
        {
            get
            {
                List<REChunk> result = new List<REChunk>();

                REChunk chunk = new REChunk();
                result.Add(chunk);

                // Uses the same scheme as anchors: the token index sits at offset 0 and is shifted
                // by whatever text precedes it.
                chunk.Data.TokensMap[0] = new HashSet<int>();
                chunk.Data.TokensMap[0].Add(TokenIndex);

                return result;
            }
        }
    }

    public class RELookaroundAssertion : RENode
    {

        public List<RENode> Groups { get; }
        public RELookaroundDirection Direction { get; }
        public RELookaroundType LookAroundType { get; }

        public RELookaroundAssertion(List<RENode> groups, RELookaroundDirection direction, RELookaroundType lookAroundType)
        {
            Groups = groups;
            Direction = direction;
            LookAroundType = lookAroundType;
        }

        /// <summary>
        /// Only '=' and '!' are recognised; any other character gives RELookaroundNotFound.
        /// </summary>
        public static RELookaroundType RELookaroundTypeFromCharacter(char c)
        {
            switch (c)
            {
                case '=':
                    return RELookaroundType.RELookaroundPositive;
                case '!':
                    return RELookaroundType.RELookaroundNegative;
                default:
                    return RELookaroundType.RELookaroundNotFound;
            }
        }

        List<REChunk> RENode.Results
        {
            get
            {
                // stub!
                return new List<REChunk>() { new REChunk() };
            }
        }
    }

    public class REGroup : RENode
    {
        List<REChunk> RENode.Results
        {
            get
            {
                // The children form a sequence: with children yielding ["a","b"] and ["c"], the
                // group yields "ac" and "bc".
                List<REChunk> chunks = REChunk.RECombine(CollectionHelpers.MappedArrayUsingBlock(Groups, new Func<RENode, List<REChunk>>((RENode group) =>
                {
                    return group.Results;
                })));

                // A positive Number takes precedence over Name, and a group with neither, as built
                // by the one-argument constructor, records nothing.
                if (Number > 0)
                {
                    foreach (REChunk chunk in chunks)
                    {
                        // Each chunk stores itself under the group's number, so back references to
                        // this group read exactly the text this combination produced.
                        chunk.Data.GroupContentsMap[Number] = chunk;
                    }
                }
                else if (!string.IsNullOrEmpty(Name))
                {
                    foreach (REChunk chunk in chunks)
                    {
                        chunk.Data.NamedGroupContentsMap[Name] = chunk;
                    }
                }

                return chunks;
            }
        }

        public List<RENode> Groups { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }

        public REGroup(List<RENode> groups)
        {
            Groups = groups;
        }

        public REGroup(List<RENode> groups, int number)
        {
            Groups = groups;
            Number = number;
        }

        public REGroup(List<RENode> groups, string name)
        {
            Groups = groups;
            Name = name;
        }
    }

    public class REOrGroup : RENode
    {

        List<REChunk> RENode.Results
        {
            get
            {
                // Alternatives are listed in order, with Group1's combinations first and no
                // removal of duplicates: for a|bc the result is "a" then "bc".
                List<REChunk> results = new List<REChunk>();

                results.AddRange(REChunk.RECombine(CollectionHelpers.MappedArrayUsingBlock(Group1, new Func<RENode, List<REChunk>>((RENode node) =>
                {
                    return node.Results;
                }))));

                results.AddRange(REChunk.RECombine(CollectionHelpers.MappedArrayUsingBlock(Group2, new Func<RENode, List<REChunk>>((RENode node) =>
                {
                    return node.Results;
                }))));

                return results;
            }
        }

        public List<RENode> Group1 { get; set; }

        public List<RENode> Group2 { get; set; }


        public REOrGroup(List<RENode> group1, List<RENode> group2)
        {
            Group1 = group1;
            Group2 = group2;
        }
    }
}
