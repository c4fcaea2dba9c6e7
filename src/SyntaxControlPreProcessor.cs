using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace talnelor
{
    /// <summary>
    /// Strips the Markdown markup from a line so that only its prose is tagged, and maps positions
    /// in the stripped text back to positions in the raw line.
    /// </summary>
    public class SyntaxControlPreProcessor
    {
        // Block markers at the start of a line: quotes, headers, list items and task boxes.
        static readonly Regex blockPrefixRegex = new Regex(@"^\s*(?:>\s?)*(?:#{1,6}\s+|(?:[-*+]|\d+[.)])\s+(?:\[[ xX]\]\s+)?)?");
        // Links and images: only the text between the brackets is kept.
        static readonly Regex linkRegex = new Regex(@"!?\[([^\]]*)\]\([^)]*\)");
        static readonly Regex footnoteRegex = new Regex(@"\[\^[^\]]*\]");
        // Emphasis, strike-through, highlight and code markers; '_' only outside words.
        static readonly Regex emphasisRegex = new Regex(@"\*+|~~|==|`+|(?<![\p{L}\p{N}])_+|_+(?![\p{L}\p{N}])");

        // For each character of the parsed text, its offset in the raw line; one more entry holds
        // the raw length.
        List<int> offsets = new List<int>() { 0 };

        public string Parse(string rawLine)
        {
            var removed = new bool[rawLine.Length];

            Remove(removed, 0, blockPrefixRegex.Match(rawLine).Length);
            foreach (Match match in linkRegex.Matches(rawLine))
            {
                Group text = match.Groups[1];
                Remove(removed, match.Index, text.Index - match.Index);
                Remove(removed, text.Index + text.Length, match.Index + match.Length - text.Index - text.Length);
            }
            foreach (Match match in footnoteRegex.Matches(rawLine))
            {
                Remove(removed, match.Index, match.Length);
            }
            foreach (Match match in emphasisRegex.Matches(rawLine))
            {
                Remove(removed, match.Index, match.Length);
            }

            var sb = new StringBuilder();
            offsets = new List<int>();
            for (int i = 0; i < rawLine.Length; i++)
            {
                if (!removed[i])
                {
                    sb.Append(rawLine[i]);
                    offsets.Add(i);
                }
            }
            offsets.Add(rawLine.Length);

            return sb.ToString();
        }

        static void Remove(bool[] removed, int start, int length)
        {
            for (int i = start; i < start + length; i++)
            {
                removed[i] = true;
            }
        }

        /// <summary>
        /// Maps an offset in the last parsed text to the offset in its raw line. -1 (not found)
        /// stays -1; the parsed length maps to the raw length.
        /// </summary>
        public int TranslateOffset(int parsedOffset)
        {
            if (parsedOffset < 0)
            {
                return parsedOffset;
            }

            return offsets[parsedOffset];
        }
    }
}
