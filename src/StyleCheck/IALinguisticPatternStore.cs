/*
 * Keeps the rule patterns for one language and category. Rules come either from a named resource
 * or, for the Custom category, from App.CustomStyleCheckRules. Both sources go through ParseRules,
 * which turns each non-blank line that does not start with '#' into a pattern. After loading,
 * ExpandPatterns fills each pattern's Matches, so loading must run before expansion, and each load
 * clears the list first so that reloading adds no duplicates.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace talnelor.StyleCheck
{
    public class IALinguisticPatternStore : List<IALinguisticPattern>
    {
        public IALinguisticPatternLanguage Language { get; set; }
        public IALinguisticPatternCategory Category { get; set; }

        void LoadFromResources(string resName)
        {
            Clear();

            string s = ResourcesHelpers.GetEncryptedResource(resName);
            if (!string.IsNullOrEmpty(s))
                ParseRules(s);
        }

        void ParseRules(string rawPatternsString)
        {
            using (StringReader rdr = new StringReader(rawPatternsString))
            {
                string line;
                while ((line = rdr.ReadLine()) != null)
                {
                    line = line.Trim();
                    // Lines are trimmed first, so indented '#' lines and lines holding only
                    // whitespace are skipped too.
                    if (line.Length > 0 && !line.StartsWith("#"))
                    {
                        IALinguisticPattern pattern = new IALinguisticPattern(line);
                        Add(pattern);
                    }
                }
            }
        }

        void LoadCustomRules()
        {
            Clear();

            if (!string.IsNullOrEmpty(App.CustomStyleCheckRules.CustomRules))
                ParseRules(App.CustomStyleCheckRules.CustomRules);
        }

        public void ReloadCustomRules()
        {
            // Only a Custom store reloads; for any other category this call does nothing.
            if (Category == IALinguisticPatternCategory.Custom)
            {
                LoadCustomRules();
                ExpandPatterns();
            }
        }

        void ExpandPatterns()
        {
            REConfiguration cfg = new REConfiguration(new List<RETokenDefinition>() { new RETokenDefinition('~', 2), }, RECompareOptions.RECompareDefault, RECompareOptions.RECompareDefault);
            IARegexParser regex = new IARegexParser();

            // Each pattern is expanded over its whole text, from 0 to Length, with the '~' token
            // definition built above.
            foreach (IALinguisticPattern pattern in this)
                pattern.Matches = regex.REExpandPattern(pattern.Pattern, new Range<int>(0, pattern.Pattern.Length), cfg);
        }

        public IALinguisticPatternStore(IALinguisticPatternLanguage _language, IALinguisticPatternCategory _category, string resName = null)
        {
            Language = _language;
            Category = _category;

            // A Custom store ignores resName, and a non-Custom store given no resName stays empty,
            // so expansion has nothing to do.
            if (_category != IALinguisticPatternCategory.Custom && resName != null)
                LoadFromResources(resName);
            else if (Category == IALinguisticPatternCategory.Custom)
                LoadCustomRules();

            ExpandPatterns();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IALinguisticPattern pattern in this)
                sb.AppendLine(pattern.ToString());

            return sb.ToString();
        }
    }


}
