namespace talnelor
{
    public static class SmartCharsExtensions
    {
        private static readonly string[,] smartChars = {
            { "\u201C", "\"" }, { "\u201D", "\"" }, { "\u201E", "\"" }, { "\u201F", "\"" }, { "\u00AB", "\"" }, { "\u00BB", "\"" },
            { "\u2018", "'" }, { "\u2019", "'" }, { "\u201A", "'" }, { "\u201B", "'" },
            { "\u2010", "-" }, { "\u2011", "-" }, { "\u2012", "-" }, { "\u2013", "-" }, { "\u2014", "-" }, { "\u2015", "-" },
            { "\u2026", "..." }, { "\u00A0", " " }
        };

        /// <summary>
        /// The text with typographic quotes, dashes, ellipses and non-breaking spaces replaced by
        /// their plain ASCII forms (paste special).
        /// </summary>
        public static string ReplaceSmartChars(this string text)
        {
            for (int i = 0; i < smartChars.GetLength(0); i++) {
                text = text.Replace(smartChars[i, 0], smartChars[i, 1]);
            }
            return text;
        }
    }
}
