/*
 * Splits a text into words and, for each of seven languages, counts the words found in that
 * language's list of common words; the language with the highest count is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace talnelor
{
    /// <summary>
    /// Guesses the language of a text from the share of each language's common words in it.
    /// </summary>
    public static class LanguageDetector
    {
        /// <summary>
        /// One word can be in several lists: "la" adds one to fra, spa and ita alike, so closely
        /// related languages often score near each other.
        /// </summary>
        static readonly Dictionary<string, HashSet<string>> stopWords = new Dictionary<string, HashSet<string>>()
        {
            { "eng", Words("the and of to is in that it was for on are with as be at by this have from or not but what all were when which there their will would an your has had been they you he she") },
            { "fra", Words("le la les et des est un une du que qui dans pour pas sur au avec ce il elle sont nous vous ils mais ou par plus son sa ses été être aux cette je") },
            { "deu", Words("der die das und ist nicht ein eine zu den von mit sich des auf für im dem auch es an als wie aus bei nach oder wird sind ich sie er wir noch über") },
            { "spa", Words("el la los las y es en que un una del por con para se no lo su al como más pero sus le ya o este sí está son muy también") },
            { "ita", Words("il lo la gli le e è di che un una per non del della con sono come si da al più ma anche questo alla nel") },
            { "nld", Words("de het een en van is dat op te zijn niet met voor er aan ook als bij maar om dan nog wat werd naar deze uit door") },
            { "por", Words("o os a as e é de do da que um uma em para com não por se no na mais dos das ao mas como foi são seu sua também") },
        };

        /// <summary>
        /// Runs of letters only, so digits and punctuation split words: "don't" gives "don" and
        /// "t".
        /// </summary>
        static readonly Regex wordRegex = new Regex(@"\p{L}+");

        static HashSet<string> Words(string list)
        {
            // The lists are split on single spaces and lower-case, and a repeated word is kept
            // once.
            return new HashSet<string>(list.Split(' '));
        }

        /// <summary>
        /// Returns the three-letter code ("eng", "fra", "deu"...) of the language with the most
        /// common words in text, or null when no language has any.
        /// </summary>
        public static string GetLanguage(string text)
        {
            // Every language starts at 0, so each one is ranked even if none of its words appear.
            var counts = stopWords.ToDictionary(language => language.Key, language => 0);

            foreach (Match match in wordRegex.Matches(text))
            {
                // The lists are lower-case, so "The" is lowered to "the" to match.
                string word = match.Value.ToLowerInvariant();
                foreach (var language in stopWords)
                {
                    if (language.Value.Contains(word))
                        counts[language.Key]++;
                }
            }

            // The sort keeps the dictionary's order for equal counts, so on a tie the language
            // that comes first there wins.
            var best = counts.OrderByDescending(count => count.Value).First();
            // "the cat and the dog" gives eng 3 and every other language 0, so "eng"; an empty
            // text leaves all counts at 0 and gives null.
            return best.Value > 0 ? best.Key : null;
        }
    }
}
