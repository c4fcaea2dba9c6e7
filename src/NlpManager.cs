/*
 * Tags English text with Penn Treebank parts of speech, using word lists and rules rather than a
 * trained model. SplitSentences cuts text at terminators followed by white space. TokenizeSentence
 * cuts a sentence into words, numbers, punctuation and split-off clitics. PosTagTokens first gives
 * every token a tag from the word lists or its spelling, then revises tags by looking at their
 * left neighbours. Callers pass each step's output to the next step; all tables are static and are
 * only read after they are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace talnelor
{
    /// <summary>
    /// Splits text into sentences and tokens and tags each token with its Penn Treebank part of
    /// speech, for English, by closed-class word lists, suffix rules and a few context rules.
    /// Sentences and tokens are substrings of the text they come from.
    /// </summary>
    public class NlpManager
    {
        /// <summary>
        /// Compared, ignoring case, against the text after the last space before a period, so "Mr."
        /// and "e.g." match but "(Mr." does not.
        /// </summary>
        static readonly HashSet<string> abbreviations = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "mr", "mrs", "ms", "dr", "prof", "st", "vs", "etc", "e.g", "i.e", "cf", "jr", "sr", "fig"
        };

        // Sentence ends: terminators (and closing quotes or brackets) before white space.
        static readonly Regex sentenceEndRegex = new Regex(@"[.!?]+[""'’”)\]]*(?=\s)");

        // Words with inner apostrophes, hyphens or dots ("don't", "well-known", "e.g"), numbers,
        // then any other single character.
        static readonly Regex tokenRegex = new Regex(@"\d+(?:[.,:]\d+)*(?![\p{L}\p{N}])|[\p{L}\p{N}]+(?:['’.\-][\p{L}\p{N}]+)*|\.\.\.|--|``|''|\S");

        // Clitics split off as Penn Treebank does: "don't" -> "do" "n't", "it's" -> "it" "'s".
        static readonly Regex cliticRegex = new Regex(@"^(.+?)(n['’]t|['’](?:s|re|ll|ve|d|m))$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Built once per process; a word given two tags keeps the tag from the later add call.
        /// </summary>
        static readonly Dictionary<string, string> closedClass = BuildClosedClass();

        static Dictionary<string, string> BuildClosedClass()
        {
            var words = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Action<string, string> add = (tag, list) =>
            {
                foreach (var word in list.Split(' '))
                    words[word] = tag;
            };

            add("DT", "the a an this that these those each every some any no all both either neither another");
            add("PRP", "i you he she it we they me him her us them myself yourself himself herself itself ourselves themselves");
            add("PRP$", "my your his its our their");
            add("IN", "of in on at by for with from about into onto over under after before between through during without within because if while although though since until unless than as like upon against among across behind beyond near toward towards via whether");
            add("TO", "to");
            add("CC", "and or but nor yet plus");
            add("MD", "can could may might must shall should will would 'll 'd");
            add("WDT", "which whichever");
            add("WP", "who whom what whoever");
            add("WP$", "whose");
            add("WRB", "when where why how");
            add("EX", "there");
            add("RB", "not n't very too also just only never always often here now then soon already still again even quite rather almost perhaps maybe so once ever seldom away back later together instead ago");
            add("VB", "be");
            add("VBZ", "is has does");
            add("VBP", "are am have do 're 'm 've");
            add("VBD", "was were had did said made went took came saw knew got gave found thought told became left felt brought began kept held wrote stood heard meant met ran paid sat spoke led grew lost fell sent built understood drew broke spent rose drove bought wore chose");
            add("VBN", "been done gone taken seen known given written spoken broken chosen");
            add("VBG", "being having doing");
            add("POS", "'s ’s");
            add("JJ", "good bad new old great big small little large long high low young few many much other same own last first next different important early late able sure whole free full clear real best better");
            add("UH", "oh yes hello ok okay");
            add("NN", "something nothing everything anything someone everyone anyone nobody");
            return words;
        }

        /// <summary>
        /// The VBZ and VBP rules in PosTagTokens check these against the previous token itself,
        /// ignoring case.
        /// </summary>
        static readonly HashSet<string> pluralSubjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "i", "you", "we", "they" };
        static readonly HashSet<string> singularSubjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "he", "she", "it" };

        /// <summary>
        /// Only English is tagged.
        /// </summary>
        public static bool IsSupportedLanguage(string language)
        {
            // An exact, case-sensitive match on the three-letter code, so "en" or "ENG" returns
            // false.
            return language == "eng";
        }

        /// <summary>
        /// Example: "Mr. Smith left. He ran." skips the period after Mr and ends the first sentence
        /// after "left.". The last period has no white space after it, so the final AddSentence
        /// picks it up.
        /// </summary>
        public string[] SplitSentences(string text)
        {
            var sentences = new List<string>();
            int start = 0;

            foreach (Match match in sentenceEndRegex.Matches(text))
            {
                // end includes any closing quotes or brackets the match took in, so they stay with
                // their sentence.
                int end = match.Index + match.Length;
                // "Mr. Smith" or "e.g. this" do not end a sentence.
                var lastWord = text.Substring(start, match.Index - start).Split(' ').Last();
                // start does not move on an abbreviation, so the next match's substring spans both
                // parts.
                if (match.Value.StartsWith(".") && abbreviations.Contains(lastWord))
                    continue;

                AddSentence(sentences, text.Substring(start, end - start));
                start = end;
            }
            AddSentence(sentences, text.Substring(start));

            return sentences.ToArray();
        }

        static void AddSentence(List<string> sentences, string sentence)
        {
            sentence = sentence.Trim();
            // Trimming and dropping empty pieces means trailing white space never yields an empty
            // sentence.
            if (sentence.Length > 0)
                sentences.Add(sentence);
        }

        public string[] TokenizeSentence(string sentence)
        {
            var tokens = new List<string>();

            // Example: "Don't stop at 3.14." gives Don't, stop, at, 3.14 and the final period. A
            // number keeps inner dots, commas and colons only when no letter follows it.
            foreach (Match match in tokenRegex.Matches(sentence))
            {
                var clitic = cliticRegex.Match(match.Value);
                // The lazy first group leaves the shortest stem before the clitic: "Don't" becomes
                // "Do" and "n't", and "can't" becomes "ca" and "n't".
                if (clitic.Success)
                {
                    tokens.Add(clitic.Groups[1].Value);
                    tokens.Add(clitic.Groups[2].Value);
                }
                else
                {
                    tokens.Add(match.Value);
                }
            }

            return tokens.ToArray();
        }

        /// <summary>
        /// Returns one tag per token, in order.
        /// </summary>
        public string[] PosTagTokens(string[] tokens)
        {
            // tags runs parallel to tokens; an empty token array gives an empty result.
            var tags = new string[tokens.Length];

            for (int i = 0; i < tokens.Length; i++)
            {
                // The first token, and any token after an opening quote, counts as a sentence
                // start, so a capital there does not by itself make it NNP.
                tags[i] = LexicalTag(tokens[i], i == 0 || tags[i - 1] == "``");
            }

            // Context rules, left to right, on the lexical tags.
            for (int i = 1; i < tokens.Length; i++)
            {
                // The rules read tags[i - 1] after it may already have been revised, and only the
                // first rule that applies changes a token.
                string previous = tags[i - 1];
                string word = tokens[i].ToLowerInvariant();
                // Every rule except the VBD one requires open, so closed-class words keep their
                // lexical tag under those rules.
                bool open = !closedClass.ContainsKey(word);

                // Example: in "They walk", walk is tagged NN by its spelling, and the last rule
                // turns it into VBP. In "didn't know", Follows skips the RB n't to reach "did".
                if (open && (previous == "TO" || previous == "MD" || Follows(tokens, tags, i, doForms)) && tags[i].StartsWith("N"))
                    tags[i] = "VB";                                     // "to walk", "can write", "didn't know"
                else if (open && (previous == "DT" || previous == "PRP$") && tags[i].StartsWith("VB") && tags[i] != "VBN")
                    tags[i] = tags[i] == "VBZ" ? "NNS" : "NN";          // "the run", "a building"
                else if (tags[i] == "VBD" && Follows(tokens, tags, i, beAndHaveForms))
                    tags[i] = "VBN";                                    // "has walked", "was built"
                else if (open && tags[i] == "NNS" && (singularSubjects.Contains(tokens[i - 1]) || previous == "NN" || previous == "NNP"))
                    tags[i] = "VBZ";                                    // "she walks", "the dog barks"
                else if (open && tags[i] == "NN" && pluralSubjects.Contains(tokens[i - 1]))
                    tags[i] = "VBP";                                    // "they walk"
            }

            return tags;
        }

        static readonly HashSet<string> beAndHaveForms = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "is", "are", "am", "was", "were", "be", "been", "being", "'s", "'re", "'m", "has", "have", "had", "having", "'ve"
        };
        static readonly HashSet<string> doForms = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "do", "does", "did" };

        /// <summary>
        /// True when the token before index, or the one before that past an adverb ("has not
        /// walked"), is one of forms.
        /// </summary>
        static bool Follows(string[] tokens, string[] tags, int index, HashSet<string> forms)
        {
            // Requires index to be at least 1; the adverb skip stops at the first token, so it
            // never reads before the start of the array.
            index--;
            if (index > 0 && tags[index] == "RB")
                index--;

            return forms.Contains(tokens[index]);
        }

        static string LexicalTag(string token, bool sentenceStart)
        {
            string tag;
            // The closed-class lookup ignores case, so "The" in any position becomes DT before the
            // capital test is reached.
            if (closedClass.TryGetValue(token, out tag))
                return tag;

            switch (token)
            {
                case ".": case "!": case "?": case "...": return ".";
                case ",": return ",";
                case ":": case ";": case "--": case "-": return ":";
                case "\"": case "“": case "``": return "``";
                case "”": case "''": return "''";
                case "(": case "[": case "{": return "-LRB-";
                case ")": case "]": case "}": return "-RRB-";
                case "$": case "€": case "£": return "$";
                case "#": return "#";
            }

            // Tokens are never empty, so token[0] exists; "3.14" and "90s" both become CD.
            if (char.IsDigit(token[0]))
                return "CD";
            // Symbols the switch does not list, such as % or &, become SYM.
            if (!char.IsLetter(token[0]))
                return "SYM";

            string lower = token.ToLowerInvariant();

            // A capital outside a sentence start makes a proper noun before any suffix rule is
            // tried.
            if (char.IsUpper(token[0]) && !sentenceStart)
                return "NNP";

            // The suffix checks run in order and the first match wins: "happiness" is NN by -ness,
            // "quickly" is RB, "running" is VBG, "walked" is VBD, and "feed" falls through.
            foreach (var suffix in new[] { "ment", "tion", "sion", "ness", "ity", "ism", "ship", "hood", "ance", "ence", "thing" })
            {
                if (lower.EndsWith(suffix))
                    return "NN";
            }
            if (lower.Length > 4 && lower.EndsWith("ly"))
                return "RB";
            if (lower.Length > 4 && lower.EndsWith("ing"))
                return "VBG";
            if (lower.Length > 3 && lower.EndsWith("ed") && !lower.EndsWith("eed"))
                return "VBD";
            foreach (var suffix in new[] { "ous", "ful", "able", "ible", "ive", "less", "ical", "ish" })
            {
                // The length guard keeps short words out: "useful" (6 > 5) is JJ, but "five" (4,
                // not > 5) is not.
                if (lower.Length > suffix.Length + 2 && lower.EndsWith(suffix))
                    return "JJ";
            }
            // A word counts as plural only above three letters and not when it ends in ss, us or
            // is: "cats" is NNS, while "glass", "status" and "analysis" stay NN.
            if (lower.Length > 3 && lower.EndsWith("s") && !lower.EndsWith("ss") && !lower.EndsWith("us") && !lower.EndsWith("is"))
                return "NNS";

            return "NN";
        }
    }
}
