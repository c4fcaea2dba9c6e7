/*
 * Parses an InfoPlist.strings file from a localization folder into a key/value dictionary,
 * splitting each line at its equals sign and stripping quotes, semicolons and spaces from both
 * sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace talnelor
{
    class TemplateLocalization
    {
        private Dictionary<string, string> localizations;
        public Dictionary<string, string> Localizations
        {
            get { return localizations; }
        }
    
        private string sanitizeString(string input)
        {
            var chars = new char[] { '"', ';',' '};
            // For example the line "Title" = "Hello"; yields key Title and value Hello.
            return input.Trim(chars).Trim(chars);
        }

        public bool Load(string lprojPath)
        {
            // Cleared first, so a missing file leaves the dictionary empty rather than holding
            // earlier entries.
            localizations.Clear();
            try
            {
                var path = Path.Combine(lprojPath, "InfoPlist.strings");
                if (File.Exists(path))
                {
                    var lines = File.ReadAllLines(path);
                    foreach (var line in lines)
                    {
                        if (line.Contains("="))
                        {
                            var splits = line.Split(new char[] {'='});
                            // Lines with more than one equals sign are skipped; a repeated key
                            // keeps its last value.
                            if (splits.Length == 2)
                            {
                                var key = sanitizeString(splits[0]);
                                var value = sanitizeString(splits[1]);
                                localizations[key] = value;
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception) { }
            // False when the file does not exist or any exception occurs; true once the file was
            // read, even if no line matched.
            return false;
        }
      
        public TemplateLocalization()
        {
            localizations = new Dictionary<string, string>();
        }
    }
}
