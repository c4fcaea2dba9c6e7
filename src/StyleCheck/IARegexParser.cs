/*
 * Turns a regular-expression pattern into RENode trees and then into REMatch results.
 * REExpandPattern wraps the string in a Markdig StringSlice, REParsePattern walks it into nodes,
 * IARegexHelpers.REExpandNodes expands them, and each resulting chunk becomes an REMatch with its
 * anchors and token positions. REParsePattern recurses for groups, lookarounds and alternation,
 * sharing one slice and one group counter by ref, so each level resumes exactly where the inner
 * one stopped. The '\0' the slice returns past its end is treated as end of input throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using Markdig.Helpers;

namespace talnelor.StyleCheck
{
    public class IARegexParser
    {
        /// <summary>
        /// Moves the buffer into the set as one member and empties it, so each call adds one entry
        /// (a character or a surrogate pair); the SortedSet drops duplicates.
        /// </summary>
        static void REEmptyCharacterSetBuffer(ref string str, SortedSet<string> results)
        {
            results.Add(str);
            str = "";
        }

        /// <summary>
        /// Lists the members of a bracket body, without the brackets, as strings. A range expands
        /// only when both ends lie in the same one of a–z, A–Z or 0–9 and the start is not after
        /// the end, so "a-c9" gives a, b, c and 9.
        /// </summary>
        static SortedSet<string> REParseCharacterSet(string characters)
        {
            var results = new SortedSet<string>();

            var buffer = "";

            for (int i = 0; i < characters.Length; i++)
            {
                char c = characters[i];

                char cNext;

                // A high surrogate followed by a low one is stored as one two-char string, keeping
                // a character outside the Basic Multilingual Plane whole.
                if (char.IsHighSurrogate(c) && i + 1 < characters.Length)
                {
                    if (char.IsLowSurrogate(cNext = characters[i + 1]))
                    {
                        buffer += c.ToString();
                        buffer += cNext.ToString();

                        IARegexParser.REEmptyCharacterSetBuffer(ref buffer, results);

                        continue;
                    }
                }

                // A '-' needs a character on each side to form a range; a leading or trailing '-'
                // is literal.
                if (c == '-' && i > 0 && i + 1 < characters.Length)
                {
                    var cPrevious = characters[i - 1];
                    cNext = characters[i + 1];

                    // In "a-c", 'a' was already added on the previous step and the set absorbs the
                    // repeat. Mixed ends such as "a-Z" or "0-a" fail every clause and fall to the
                    // literal branch.
                    if (cPrevious <= cNext &&
                        ((cPrevious >= 'a' && cNext <= 'z') ||
                        (cPrevious >= 'A' && cNext <= 'Z') ||
                        (cPrevious >= '0' && cNext <= '9')))
                    {
                        // cNext is at most 'z' here, so charStart cannot wrap around and the loop
                        // always ends.
                        for (char charStart = cPrevious; charStart <= cNext; charStart++)
                        {
                            buffer += charStart.ToString();

                            IARegexParser.REEmptyCharacterSetBuffer(ref buffer, results);
                        }

                        i++;
                    }
                    else
                    {
                        // Not a range: the '-' is a literal and the next character is read as usual.
                        buffer += c.ToString();

                        IARegexParser.REEmptyCharacterSetBuffer(ref buffer, results);
                    }
                }
                else
                {
                    buffer += c.ToString();

                    IARegexParser.REEmptyCharacterSetBuffer(ref buffer, results);
                }
            }

            return results;
        }

        /// <summary>
        /// Looks one character ahead; only if it passes test does the slice step onto it, so on
        /// true CurrentChar is the tested character and on false nothing moves. End of input
        /// reports false without calling test.
        /// </summary>
        static bool REAdvanceIf(ref StringSlice line, Func<char, bool> test)
        {
            char ch = line.PeekChar();

            if (ch == default(char))
            {
                return false;
            }

            bool passed = test(ch);

            if (passed)
            {
                line.NextChar();
            }

            return passed;
        }

        /// <summary>
        /// Collects characters from the current one while test holds; test also gets the count
        /// collected so far. When a character fails, it steps back so the slice rests just before
        /// it, on the last collected character (or the one before the start when nothing was
        /// collected). The caller's next NextChar then lands on the terminator.
        /// </summary>
        static string RECollectWhile(ref StringSlice line, Func<char, int, bool> test)
        {
            var sb = new StringBuilder();
            char ch = line.CurrentChar;

            // At end of input the loop exits without stepping back, so the caller's next NextChar
            // returns '\0'.
            while (ch != (char)0)
            {
                if (test(ch, sb.Length))
                {
                    sb.Append(ch);
                }
                else
                {
                    line.GoBack(1);

                    break;
                }

                ch = line.NextChar();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses until end of input or an unmatched ')' and returns one RERepeater per element.
        /// Each branch of the first switch leaves the slice on the last character of its element,
        /// so the shared NextChar afterwards sees a possible quantifier. On ')' it returns with the
        /// slice still on ')', the caller's group's last character.
        /// </summary>
        static List<RENode> REParsePattern(ref StringSlice line, ref int numberOfGroups, REConfiguration configuration)
        {
            var results = new List<RENode>();

            RENode previousNode = null;
            var currentCharacter = line.CurrentChar;

            while (currentCharacter != (char)0)
            {
                switch (currentCharacter)
                {
                    case '(': // Sub-grouping
                        if (REAdvanceIf(ref line, (ch) => ch == '?'))
                        {
                            // Non-capturing (?:...) and atomic (?>...) groups both become an
                            // unnumbered REGroup; NextChar moves from ':' or '>' onto the body.
                            if (REAdvanceIf(ref line, (ch) => ch == ':' || ch == '>')) // (?:...)
                            {
                                line.NextChar();
                                previousNode = new REGroup(IARegexParser.REParsePattern(ref line, ref numberOfGroups, configuration));
                            }
                            else if (REAdvanceIf(ref line, (ch) => ch == '#')) // (?# comment )
                            {
                                // RECollectWhile stops on the comment's last character and the
                                // next NextChar lands on ')'; the comment yields an REVoid.
                                line.NextChar();
                                _ = RECollectWhile(ref line, (ch, idx) => ch != ')');
                                line.NextChar();
                                previousNode = new REVoid();
                            }
                            else
                            {
                                RELookaroundType lookaroundType;

                                if (REAdvanceIf(ref line, (ch) => ch == '=' || ch == '!'))
                                {
                                    lookaroundType = RELookaroundAssertion.RELookaroundTypeFromCharacter(line.CurrentChar);
                                    line.NextChar();
                                    previousNode = new RELookaroundAssertion(REParsePattern(ref line, ref numberOfGroups, configuration), RELookaroundDirection.RELookahead, lookaroundType);
                                }
                                else if (REAdvanceIf(ref line, (ch) => ch == '<')) // (?<=...), (?<!...)
                                {
                                    if (REAdvanceIf(ref line, (ch) => ch == '=' || ch == '!'))
                                    {
                                        lookaroundType = RELookaroundAssertion.RELookaroundTypeFromCharacter(line.CurrentChar);
                                        line.NextChar();
                                        previousNode = new RELookaroundAssertion(REParsePattern(ref line, ref numberOfGroups, configuration), RELookaroundDirection.RELookbehind, lookaroundType);
                                    }
                                    else // (?<name>...)
                                    {
                                        // Moves onto the name; after it is collected the two
                                        // NextChar calls pass '>' and land on the body. Named
                                        // groups do not advance numberOfGroups.
                                        line.NextChar();
                                        var name = RECollectWhile(ref line, (ch, idx) => ch != '>');
                                        line.NextChar();
                                        line.NextChar();

                                        previousNode = new REGroup(REParsePattern(ref line, ref numberOfGroups, configuration), name);
                                    }
                                }
                                else // options
                                {
                                    // Inline options such as (?i) or (?i:...): the slice moves
                                    // from '?' onto the first modifier, RECollectWhile stops on
                                    // the last one, and NextChar lands on ':' or ')'. The letters
                                    // are not recorded in any node.
                                    line.NextChar();
                                    _ = RECollectWhile(ref line, (ch, idx) => REMatch.RECharacterIsModifier(ch));
                                    line.NextChar();

                                    // ':' opens a scoped group; ')' ends a bare option setting,
                                    // which yields an REVoid with the slice on ')'.
                                    if (line.CurrentChar == ':')
                                    {
                                        line.NextChar();
                                        previousNode = new REGroup(REParsePattern(ref line, ref numberOfGroups, configuration));
                                    }
                                    else
                                    {
                                        previousNode = new REVoid();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Numbers are taken before the body is parsed, so in "(a(b))" the
                            // outer group is 1 and the inner is 2.
                            var groupNumber = ++numberOfGroups;

                            line.NextChar();
                            previousNode = new REGroup(IARegexParser.REParsePattern(ref line, ref numberOfGroups, configuration), groupNumber);
                        }

                        break;
                    // Returns without consuming ')' or reading a quantifier; the caller that built
                    // the group reads the quantifier after it.
                    case ')':
                        return results;
                    case '[': // Character set
                        // The set runs to the first ']', where the slice is left. A leading '^'
                        // sets the negated flag, and the members come from the text passed through
                        // StripPrefix("^").
                        line.NextChar();
                        var characters = IARegexParser.RECollectWhile(ref line, (ch, idx) => ch != ']');

                        line.NextChar();
                        previousNode = new RECharacterSet(IARegexParser.REParseCharacterSet(characters.StripPrefix("^")), characters.StartsWith("^"));
                        break;
                    case '.':
                        previousNode = new REDot();
                        break;
                    // Everything parsed so far at this level is the left side and the rest of the
                    // level the right side, so "a|b|c" nests as a|(b|c). The immediate return
                    // skips the quantifier step; the inner call stopped on ')' or end of input,
                    // where the caller expects the slice.
                    case '|':
                        line.NextChar();
                        var parsed = IARegexParser.REParsePattern(ref line, ref numberOfGroups, configuration);
                        previousNode = new REOrGroup(results, parsed);
                        return new List<RENode> { previousNode };
                    case '^':
                        previousNode = new REAnchorAssertion(REAnchor.REAnchorStringOrLineStart);
                        break;
                    case '$':
                        previousNode = new REAnchorAssertion(REAnchor.REAnchorStringOrLineEnd);
                        break;
                    case '\\':
                        {
                            // A digit after the backslash is stepped onto, then RECollectWhile
                            // takes the whole digit run, ending on its last digit.
                            var regexNumber = REAdvanceIf(ref line, (ch) => ch.IsDigit()) ? RECollectWhile(ref line, (ch, idx) => ch.IsDigit()) : "";
                            if (regexNumber.Length > 0)
                            {
                                // A leading zero means an octal code: "\012" gives code 10, and an
                                // 8 or 9 in the run makes Convert.ToInt32 throw FormatException.
                                // Other runs are group numbers, so "\12" is group 12.
                                if (regexNumber.StartsWith("0"))
                                {
                                    var ch = System.Convert.ToChar(System.Convert.ToInt32(regexNumber, 8));
                                    previousNode = new RECharacter(ch.ToString());
                                }
                                else
                                {
                                    previousNode = new REBackReference(System.Convert.ToInt32(regexNumber));
                                }
                            }
                            else
                            {
                                if (line.Start < line.End)
                                {
                                    var escapedCharacter = line.NextChar();
                                    var anchor = REMatchAnchor.REAnchorFromEscapedCharacter(escapedCharacter);

                                    if (anchor != REAnchor.REAnchorNotFound)
                                    {
                                        previousNode = new REAnchorAssertion(anchor);
                                    }
                                    else
                                    {
                                        // \k<name> is a named back-reference ending on '>'; the
                                        // break leaves the switch before the literal fallback.
                                        if (escapedCharacter == 'k') // \k<name>
                                        {
                                            if (REAdvanceIf(ref line, (ch) => ch == '<'))
                                            {
                                                line.NextChar();
                                                var name = RECollectWhile(ref line, (ch, idx) => ch != '>');
                                                line.NextChar();
                                                previousNode = new REBackReference(name);
                                                break;
                                            }
                                        }

                                        // Any other escape, including \k without '<', is taken
                                        // literally: "\." gives '.' and "\d" gives 'd'.
                                        previousNode = new RECharacter(escapedCharacter.ToString());
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        previousNode = new RECharacter(currentCharacter.ToString());
                        // A token needs its character repeated exactly Length times; the idx test
                        // caps the run. With a definition ('%', 2), "%%x" gives a token assertion
                        // for that definition's index, while "%x" restores Start and stays a
                        // literal '%'. The first definition that fits wins.
                        for (int i = 0; i < configuration.TokenDefinitions.Count; i++)
                        {
                            RETokenDefinition tokenDefinition = configuration.TokenDefinitions[i];

                            if (currentCharacter == tokenDefinition.Character)
                            {
                                var start = line.Start;

                                var content = RECollectWhile(ref line, (ch, idx) =>
                                {
                                    return ch == tokenDefinition.Character && idx < tokenDefinition.Length;
                                });
                                if (content.Length == tokenDefinition.Length)
                                {
                                    previousNode = new RETokenAssertion(i);
                                    break;
                                }

                                line.Start = start;
                            }
                        }
                        break;
                }

                // Every element gets a repeater, Once when no quantifier follows.
                RERepeater repeater = null;
                currentCharacter = line.NextChar();

                if (currentCharacter != (char)0)
                {
                    switch (currentCharacter)
                    {
                        case '*':
                            repeater = RERepeater.Star(previousNode);
                            break;
                        case '+':
                            repeater = RERepeater.Plus(previousNode);
                            break;
                        case '?':
                            repeater = RERepeater.QuestionMark(previousNode);
                            break;
                        case '{':
                            // Collection starts on '{', so "{2,3}" collects "{2,3" and NextChar
                            // lands on '}'; RERepeater receives it through StripPrefix("{").
                            var bracketString = RECollectWhile(ref line, (ch, idx) => ch != '}');
                            line.NextChar();

                            repeater = new RERepeater(previousNode, bracketString.StripPrefix("{"));
                            break;
                        default:
                            repeater = RERepeater.Once(previousNode);
                            // Steps back so the NextChar below returns this character as the start
                            // of the next element.
                            line.GoBack(1);
                            break;
                    }

                    currentCharacter = line.NextChar();
                }
                else
                {
                    repeater = RERepeater.Once(previousNode);
                }

                results.Add(repeater);
            }

            return results;
        }

        /// <summary>
        /// Parses from the string's start with a fresh group counter; each expanded chunk becomes
        /// an REMatch with the anchors and token indexes reported for it and their positions.
        /// </summary>
        public List<REMatch> REExpandPattern(string str, Range<int> range, REConfiguration configuration)
        {   
            var numberOfGroups = 0;
            var slice = new StringSlice(str);
            var nodes = IARegexParser.REParsePattern(ref slice, ref numberOfGroups, configuration);

            var expanded = IARegexHelpers.REExpandNodes(nodes);

            return expanded.MappedArrayUsingBlock<REChunk, REMatch>((chunk) => {

                var anchors = new List<REMatchAnchor>();
                chunk.Data.EnumerateAnchorsUsingBlock((anchor, idx) =>
                {
                    anchors.Add(new REMatchAnchor(anchor, idx));
                    return false;
                });

                var tokens = new List<REMatchToken>();
                chunk.Data.EnumerateTokenIndexesUsingBlock((tokenIndex, location) =>
                {
                    tokens.Add(new REMatchToken(tokenIndex, location));
                    return false;
                });

                return new REMatch(chunk.String, anchors, tokens);
            });
        }
    }

    /// <summary>
    /// A run of Character repeated exactly Length times becomes an RETokenAssertion numbered by
    /// this definition's position in REConfiguration.TokenDefinitions.
    /// </summary>
    public class RETokenDefinition
    {
        public char Character { get; set; }
        public int Length { get; set; }

        public RETokenDefinition(char c, int length)
        {
            // A zero length would let an empty run pass the parser's length check.
            if (length == 0)
            {
                throw new ArgumentException("length must not be 0");
            }

            // '\0' marks end of input for the parser's slice, so it cannot be a token character.
            if (c == (char)0)
            {
                throw new ArgumentException("character must not be 0");
            }

            this.Character = c;
            this.Length = length;
        }
    }

    public class REConfiguration
    {
        public List<RETokenDefinition> TokenDefinitions { get; set; }
        public RECompareOptions OnOptions { get; set; }
        public RECompareOptions OffOptions { get; set; }

        public REConfiguration(List<RETokenDefinition> tokenDefinitions, RECompareOptions onOptions, RECompareOptions offOptions)
        {
            this.TokenDefinitions = tokenDefinitions;
            this.OnOptions = onOptions;
            this.OffOptions = offOptions;
        }
    }
}
