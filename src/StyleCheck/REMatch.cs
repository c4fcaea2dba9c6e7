/*
 * Holds expansion results and the character tables the parser consults. REMatch is one expanded
 * string with the anchors and custom tokens found in it, each tagged with a location;
 * REMatchAnchor maps escape letters to anchor kinds, and REMatch's static helpers classify
 * inline-option letters and map them to compare options. The constructors substitute empty lists
 * for null, so Anchors and Tokens are never null once built.
 */
using System.Collections.Generic;

namespace talnelor.StyleCheck
{

    public class REMatchAnchor
    {

        public REAnchor Anchor { get; set; }
        public int Location { get; set; }

        public REMatchAnchor(int location)
        {
            this.Location = location;
        }

        public REMatchAnchor(REAnchor anchor, int location) : this(location)
        {
            this.Anchor = anchor;
        }

        /// <summary>
        /// Maps the letter after a backslash to an anchor kind; REAnchorNotFound makes the parser
        /// try \k or a literal instead.
        /// </summary>
        public static REAnchor REAnchorFromEscapedCharacter(char c)
        {
            switch (c)
            {
                case 'A':
                    return REAnchor.REAnchorStringStart;
                case 'Z':
                    return REAnchor.REAnchorStringEndOrBeforeEndingNewline;
                case 'z':
                    return REAnchor.REAnchorStringEnd;
                case 'G':
                    return REAnchor.REAnchorContiguousMatch;
                case 'b':
                    return REAnchor.REAnchorWordBoundary;
                case 'B':
                    return REAnchor.REAnchorNonWordBoundary;
                default:
                    return REAnchor.REAnchorNotFound;
            }
        }
    }

    public class REMatchToken
    {
        public int TokenIndex { get; set; }

        public int Location { get; set; }

        public REMatchToken(int index, int location)
        {
            this.TokenIndex = index;
            this.Location = location;
        }
    }

    public class REMatch
    {
        /// <summary>
        /// String, Anchors and Tokens are get-only, so only the constructors set them; the lists
        /// themselves stay mutable.
        /// </summary>
        public string String
        {
            get;

        }

        public List<REMatchAnchor> Anchors
        {
            get;
        }

        public List<REMatchToken> Tokens
        {
            get;
        }

        public RECompareOptions OnOptions { get; set; }
        public RECompareOptions OffOptions { get; set; }

        public REMatch(string str)
        {
            this.String = str;
            this.Anchors = new List<REMatchAnchor>();
            this.Tokens = new List<REMatchToken>();
        }

        public REMatch(string str, List<REMatchAnchor> anchors)
        {
            this.String = str;
            if (anchors == null)
            {
                this.Anchors = new List<REMatchAnchor>();
            }
            else
            {
                this.Anchors = anchors;
            }
            this.Tokens = new List<REMatchToken>();
        }

        public REMatch(string str, List<REMatchAnchor> anchors, List<REMatchToken> tokens)
        {
            this.String = str;
            if (anchors == null)
            {
                this.Anchors = new List<REMatchAnchor>();
            }
            else
            {
                this.Anchors = anchors;
            }

            if (tokens == null)
            {
                this.Tokens = new List<REMatchToken>();
            }
            else
            {
                this.Tokens = tokens;
            }
        }
        /// <summary>
        /// Letters accepted inside an inline option group such as (?i-m); '-' is included so
        /// off-switches pass through RECollectWhile.
        /// </summary>
        public static bool RECharacterIsCommonModifier(char c)
        {
            switch (c)
            {
                case '-':
                case 'i':
                case 'm':
                case 's':
                case 'w':
                case 'x':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 'd' is the one modifier beyond the common set; RECompareOptionFromCharacter maps it to
        /// diacritic-insensitive comparison.
        /// </summary>
        public static bool RECharacterIsCustomModifier(char c)
        {
            switch (c)
            {
                case 'd':
                    return true;
                default:
                    return false;
            }
        }

        public static bool RECharacterIsModifier(char c)
        {
            return REMatch.RECharacterIsCommonModifier(c) ||
                REMatch.RECharacterIsCustomModifier(c);
        }

        /// <summary>
        /// Only 'i' and 'd' map to a comparison option; any other letter, including valid modifiers
        /// such as 'm', gives RECompareDefault.
        /// </summary>
        public static RECompareOptions RECompareOptionFromCharacter(char c)
        {
            switch (c)
            {
                case 'i':
                    return RECompareOptions.RECompareCaseInsensitive;
                case 'd':
                    return RECompareOptions.RECompareDiacriticInsensitive;
                default:
                    return RECompareOptions.RECompareDefault;
            }
        }
    }
}
