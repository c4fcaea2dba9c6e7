/*
 * Holds one rule line of the style checker: the pattern text, a flag set by an 'l' option, and the
 * Matches list that the owning store fills after parsing. A line starting with '/' is read as
 * /text/options, and any other line is kept as the pattern unchanged.
 */
using System.Collections.Generic;
using System.Text;

namespace talnelor.StyleCheck
{
    public class IALinguisticPattern
    {
        public bool ValidateLanguage { get; set; }
        public string Pattern { get; set; }
        public List<REMatch> Matches { get; set; }

        public IALinguisticPattern(string _pattern)
        {
            // Is this pattern a simple string or something to parse?
            ValidateLanguage = false;

            if (_pattern.StartsWith("/"))
            {
                int pos = _pattern.LastIndexOf('/');
                // Options exist only when a '/' after the first one is followed by text. For
                // example, "/foo/l" gives pos 4 and options "l", while "/foo/" and "/foo" carry
                // none. Letters other than 'l' are ignored.
                if (pos > 0 && pos < _pattern.Length - 1)
                {
                    string opts = _pattern.Substring(pos + 1);
                    _pattern = _pattern.Substring(0, pos);

                    foreach (char c in opts)
                    {
                        switch (c)
                        {
                            // Look for language qualification
                            case 'l':
                                ValidateLanguage = true;
                                break;
                        }
                    }
                }
                // Trim removes every leading and trailing '/', so "/foo/" and "/foo" both become
                // "foo".
                Pattern = _pattern.Trim('/');
            }
            else
            {
                Pattern = _pattern;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Pattern);
            sb.Append(" ==> ");
            foreach (REMatch match in Matches)
            {
                sb.Append(match.String);
                sb.Append(" || ");
            }

            return sb.ToString();
        }

    }
}
