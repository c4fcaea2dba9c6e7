using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace talnelor
{
    /// <summary>
    /// HTML named entities for XML tools, which know only the five XML ones.
    /// </summary>
    public static class StringHtmlEntities
    {
        /// <summary>
        /// Replaces each HTML named entity other than amp, lt, gt, quot and apos by its numeric
        /// form: "&amp;nbsp;" gives "&amp;#160;". Unknown names are left as they are.
        /// </summary>
        public static string SubstituteNamedEntities(string html)
        {
            return Regex.Replace(html, "&([A-Za-z][A-Za-z0-9]*);", match =>
            {
                switch (match.Groups[1].Value)
                {
                    case "amp":
                    case "lt":
                    case "gt":
                    case "quot":
                    case "apos":
                        return match.Value;
                }

                var decoded = WebUtility.HtmlDecode(match.Value);
                if (decoded == match.Value)
                    return match.Value;

                var numeric = new StringBuilder();
                for (int i = 0; i < decoded.Length; i += char.IsSurrogatePair(decoded, i) ? 2 : 1)
                    numeric.Append("&#" + char.ConvertToUtf32(decoded, i) + ";");
                return numeric.ToString();
            });
        }
    }
}
