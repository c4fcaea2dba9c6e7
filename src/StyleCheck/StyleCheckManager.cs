/*
 * Finds clichés, fillers, redundancies and user-defined phrases in text and returns the character
 * ranges to highlight. Pattern stores for French, English and German plus one custom store are
 * loaded once. Each rebuild picks the stores for the forced or detected language and the enabled
 * categories, sizes two Rabin-Karp searchers from the shortest patterns, and indexes every pattern
 * by its prefix. StyleCheck lowercases the text, takes the searchers' prefix hits, confirms each
 * candidate pattern at that position, checks its anchors and turns it into ranges.
 */
using ICSharpCode.AvalonEdit;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;

namespace talnelor.StyleCheck {
    public class StyleCheckManager {
        /// <summary>
        /// Raised at the end of every rebuild in SetupForLanguage, so listeners can run StyleCheck
        /// again with the new rules.
        /// </summary>
        public EventHandler RulesChanged;

        /// <summary>
        /// One searcher covers patterns of 1 to 5 characters and the other covers patterns of more
        /// than 5; each slides a window of its own prefix length over the text.
        /// </summary>
        private RabinKarpSearcher<char> shortSearcher;
        private RabinKarpSearcher<char> longSearcher;
        /// <summary>
        /// Map each lowercased prefix to every pattern that starts with it; AddNeedles clears and
        /// refills both.
        /// </summary>
        private Dictionary<string, List<REMatch>> shortNeedlesToMatches;
        private Dictionary<string, List<REMatch>> longNeedlesToMatches;
        /// <summary>
        /// patternLists holds the stores active for the current language and settings, picked from
        /// availablePatternList, which holds every loaded store.
        /// </summary>
        private List<IALinguisticPatternStore> patternLists;
        private List<IALinguisticPatternStore> availablePatternList;
        uint shortPrefixLength;
        uint longPrefixLength;
        IALinguisticPatternStore customRules;

        void PreLoadRules() {
            // Invoke runs the loading on the application's dispatcher at Background priority and
            // does not return until it has finished.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => {
                availablePatternList.Add(new IALinguisticPatternStore(IALinguisticPatternLanguage.French, IALinguisticPatternCategory.Cliches, "talnelor.Resources.fr-cliches.iapatterns"));
                availablePatternList.Add(new IALinguisticPatternStore(IALinguisticPatternLanguage.French, IALinguisticPatternCategory.Fillers, "talnelor.Resources.fr-fillers.iapatterns"));
                availablePatternList.Add(new IALinguisticPatternStore(IALinguisticPatternLanguage.French, IALinguisticPatternCategory.Redundancies, "talnelor.Resources.fr-redundancies.iapatterns"));
                availablePatternList.Add(new IALinguisticPatternStore(IALinguisticPatternLanguage.English, IALinguisticPatternCategory.Cliches, "talnelor.Resources.en-cliches.iapatterns"));
                availablePatternList.Add(new IALinguisticPatternStore(IALinguisticPatternLanguage.English, IALinguisticPatternCategory.Fillers, "talnelor.Resources.en-fillers.iapatterns"));
                availablePatternList.Add(new IALinguisticPatternStore(IALinguisticPatternLanguage.English, IALinguisticPatternCategory.Redundancies, "talnelor.Resources.en-redundancies.iapatterns"));
                availablePatternList.Add(new IALinguisticPatternStore(IALinguisticPatternLanguage.German, IALinguisticPatternCategory.Cliches, "talnelor.Resources.de-cliches.iapatterns"));
                availablePatternList.Add(new IALinguisticPatternStore(IALinguisticPatternLanguage.German, IALinguisticPatternCategory.Fillers, "talnelor.Resources.de-fillers.iapatterns"));
                availablePatternList.Add(new IALinguisticPatternStore(IALinguisticPatternLanguage.German, IALinguisticPatternCategory.Redundancies, "talnelor.Resources.de-redundancies.iapatterns"));
                // The custom store takes no resource name; it is kept in customRules so the
                // custom-rules handler can reload it.
                customRules = new IALinguisticPatternStore(IALinguisticPatternLanguage.User, IALinguisticPatternCategory.Custom, null);
                availablePatternList.Add(customRules);
                // Rules are built at once from the preferences (a forced language, or the custom
                // rules alone until a language is detected); later events rebuild them.
                SetupForLanguageFromPreferences();
            }));
        }

        /// <summary>
        /// Language from the last OnLanguageChanged call, used whenever the preference is not a
        /// forced language; None until a detection arrives.
        /// </summary>
        IALinguisticPatternLanguage lastKnownLanguage = IALinguisticPatternLanguage.None;
        public StyleCheckManager() {
            // The collections must exist before PreLoadRules, whose action fills
            // availablePatternList and rebuilds the others.
            this.availablePatternList = new List<IALinguisticPatternStore>();
            this.patternLists = new List<IALinguisticPatternStore>();
            this.shortNeedlesToMatches = new Dictionary<string, List<REMatch>>();
            this.longNeedlesToMatches = new Dictionary<string, List<REMatch>>();
            App.CustomStyleCheckRules.CustomRulesChanged += CustomStyleCheckRules_CustomRulesChanged;
            PreLoadRules();
        }

        private void CustomStyleCheckRules_CustomRulesChanged(object sender, EventArgs e) {
            customRules.ReloadCustomRules();
            // With custom highlighting off the custom store is not active, so a rebuild would not
            // change any result.
            if (App.UserSettings.HighlightCustom) {
                SetupForLanguageFromPreferences();
            }
        }

        void SetupForLanguage(IALinguisticPatternLanguage lang) {
            patternLists.Clear();
            foreach (var p in availablePatternList) {
                // The custom store is taken whatever the language, so with lang None it is the
                // only candidate. Example: English with fillers and custom enabled gives the
                // English fillers store and the custom store.
                if (lang == p.Language || p.Category == IALinguisticPatternCategory.Custom) {
                    switch (p.Category) {
                        case IALinguisticPatternCategory.Fillers:
                            if (App.UserSettings.HighlightFillers) {
                                patternLists.Add(p);
                            }
                            break;
                        case IALinguisticPatternCategory.Cliches:
                            if (App.UserSettings.HighlightCliches) {
                                patternLists.Add(p);
                            }
                            break;
                        case IALinguisticPatternCategory.Redundancies:
                            if (App.UserSettings.HighlightRedundancies) {
                                patternLists.Add(p);
                            }
                            break;
                        case IALinguisticPatternCategory.Custom:
                            if (App.UserSettings.HighlightCustom) {
                                patternLists.Add(p);
                            }
                            break;
                    }
                }
            }

            // Prefix lengths must be known before the searchers are built, because each searcher's
            // window length is fixed at construction. AddNeedles needs both searchers in place.
            UpdateMinLen();
            shortSearcher = new RabinKarpSearcher<char>(shortPrefixLength, new ASCIIHashFunction(101, shortPrefixLength));
            longSearcher = new RabinKarpSearcher<char>(longPrefixLength, new ASCIIHashFunction(101, longPrefixLength));
            AddNeedles();
            RulesChanged?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Maps two-letter preference codes; "auto" and any unknown code give None.
        /// </summary>
        IALinguisticPatternLanguage StyleCheckLanguageFromString(string lang) {
            switch (lang) {
                case "de":
                    return IALinguisticPatternLanguage.German;
                case "en":
                    return IALinguisticPatternLanguage.English;
                case "fr":
                    return IALinguisticPatternLanguage.French;
                case "auto":
                default:
                    return IALinguisticPatternLanguage.None;
            }
        }
        public void PreferencesChanged() {
            SetupForLanguageFromPreferences();
        }
        void SetupForLanguageFromPreferences() {
            string lang = App.UserSettings.StyleCheckLanguage;
            switch (lang) {
                case "de":
                    SetupForLanguage(IALinguisticPatternLanguage.German);
                    break;
                case "en":
                    SetupForLanguage(IALinguisticPatternLanguage.English);
                    break;
                case "fr":
                    SetupForLanguage(IALinguisticPatternLanguage.French);
                    break;
                // Any other setting, such as "auto", uses lastKnownLanguage.
                default:
                    SetupForLanguage(lastKnownLanguage);
                    break;
            }
        }
        /// <summary>
        /// Detected codes are three-letter. Any code other than "fra", "eng" or "deu" resets to None.
        /// </summary>
        public void OnLanguageChanged(LanguageChangedEventArgs e) {
            lastKnownLanguage = IALinguisticPatternLanguage.None;
            switch (e.Language) {
                case "fra":
                    this.lastKnownLanguage = IALinguisticPatternLanguage.French;
                    break;
                case "eng":
                    this.lastKnownLanguage = IALinguisticPatternLanguage.English;
                    break;
                case "deu":
                    this.lastKnownLanguage = IALinguisticPatternLanguage.German;
                    break;
            }
            // A forced preference still wins: with "de" set, detecting "eng" keeps the German
            // rules.
            SetupForLanguageFromPreferences();
        }
        /// <summary>
        /// Rebuilds both prefix tables and searcher needle sets from patternLists. Patterns sharing
        /// a prefix share one needle. Example: long patterns of 7 and 9 chars are both keyed by
        /// their first 7 chars. Patterns are keyed in lower case, as the text is searched, and a
        /// pattern that expands to "" is left out.
        /// </summary>
        private void AddNeedles() {
            shortNeedlesToMatches.Clear();
            longNeedlesToMatches.Clear();
            shortSearcher.ClearNeedles();
            longSearcher.ClearNeedles();
            List<string> shortNeedles = new List<string>();
            List<string> longNeedles = new List<string>();

            foreach (var pl in patternLists) {
                foreach (var p in pl) {
                    foreach (var mtch in p.Matches) {
                        // The split at 5 matches UpdateMinLen, so the Substring never runs past
                        // the pattern, because longPrefixLength is no longer than any long
                        // pattern.
                        if (mtch.String.Length > 5) {
                            string str = mtch.String.ToLower().Substring(0, (int)this.longPrefixLength);
                            if (!longNeedlesToMatches.ContainsKey(str)) {
                                longNeedlesToMatches[str] = new List<REMatch>();
                                longNeedles.Add(str);
                            }
                            longNeedlesToMatches[str].Add(mtch);
                        } else if (mtch.String.Length > 0) {
                            // Example: short patterns "en" and "enfin" give shortPrefixLength 2,
                            // and both are listed under "en".
                            string str = mtch.String.ToLower().Substring(0, (int)this.shortPrefixLength);
                            if (!shortNeedlesToMatches.ContainsKey(str)) {
                                shortNeedlesToMatches[str] = new List<REMatch>();
                                shortNeedles.Add(str);
                            }
                            shortNeedlesToMatches[str].Add(mtch);
                        }
                    }
                }
            }
            // Each needle list holds each prefix once, in the order it was first met.
            this.shortSearcher.AddNeedles(shortNeedles.Select(n => n.ToCharArray()));
            this.longSearcher.AddNeedles(longNeedles.Select(n => n.ToCharArray()));
            this.shortSearcher.UpdateBloomFilter();
            this.longSearcher.UpdateBloomFilter();
        }
   
        /// <summary>
        /// shortPrefixLength is the shortest pattern of 5 chars or fewer. longPrefixLength (held in
        /// longMinLen) is the shortest pattern over 5 chars. Example: lengths 4, 5, 9 and 11 give 4 and
        /// 9. A group with no patterns gets 1. Patterns that expand to "" are not counted.
        /// </summary>
        void UpdateMinLen() {
            uint minLen = uint.MaxValue;
            uint longMinLen = uint.MaxValue;
            foreach (var pl in patternLists) {
                foreach (var p in pl) {
                    foreach (var mtch in p.Matches) {
                        if (mtch.String.Length > 5) {
                            if (mtch.String.Length < longMinLen) {
                                longMinLen = (uint)mtch.String.Length;
                            }
                        } else if (mtch.String.Length > 0 && mtch.String.Length < minLen) {
                            minLen = (uint)mtch.String.Length;
                        }
                    }
                }
            }
            // The fallback of 1 gives an empty group a valid window length, because its searcher
            // is still built.
            this.shortPrefixLength = minLen != uint.MaxValue ? minLen : 1;
            this.longPrefixLength = longMinLen != uint.MaxValue ? longMinLen : 1;
        }
        
        /// <summary>
        /// Returns 0 for no patterns, otherwise the shortest length; ["abc", "de"] gives 2.
        /// </summary>
        int MinLen(IEnumerable<string> patterns) {
            if (patterns.Count() == 0) {
                return 0;
            }
            int minLen = int.MaxValue;
            foreach (string str in patterns) {
                if (str.Length < minLen) {
                    minLen = str.Length;
                }
            }
            return minLen;
        }
        
        bool IsWordChar(char c) {
            // The hyphen counts as a word character, so inside "well-known" neither side of '-' is
            // a boundary.
            return (Char.IsLetterOrDigit(c) || c == '-');
        }
        bool REAtWordBoundary(char before, char after) {
            // '\0' marks a position outside the string and counts as a non-word character, so the
            // start of "cat" is a boundary and the start of " cat" is not.
            bool beforeIsWordChar = (before == 0) ? false : IsWordChar(before);
            bool afterIsWordChar = (after == 0) ? false : IsWordChar(after);
            return (beforeIsWordChar != afterIsWordChar);
        }
        
        bool REAtNonWordBoundary(char before, char after) {
            bool beforeIsWordChar = (before == 0) ? false : IsWordChar(before);
            bool afterIsWordChar = (after == 0) ? false : IsWordChar(after);
            return (beforeIsWordChar == afterIsWordChar);
        }
        bool REAtStringStart(int index) {
            return (index == 0);
        }
        
        bool REAtStringEnd(string s, int index) {
            // An index equal to the length is the position just past the last character.
            return (index == s.Length);
        }
        bool REValidateAnchorInStringAtIndex(REAnchor anchor, string str, int index) {
            // index can lie past the end, because an anchor offset is added to the match start;
            // there both neighbours become '\0'.
            char before = (index > 0 && index - 1 < str.Length) ? str[index - 1] : '\0';
            char after = (index < str.Length) ? str[index] : '\0';
            switch (anchor) {
                case REAnchor.REAnchorStringOrLineStart:
                    return (REAtStringStart(index) || before == '\n' || before == '\r');

                case REAnchor.REAnchorStringOrLineEnd:
                    return (REAtStringEnd(str, index) || after == '\r' || after == '\n');

                case REAnchor.REAnchorStringStart:
                    return REAtStringStart(index);

                case REAnchor.REAnchorStringEndOrBeforeEndingNewline:
                    // Example: in "ab\n", index 2 passes because only the final newline follows,
                    // and index 3 passes as the string end.
                    return (REAtStringEnd(str, index) || (str.Length == index + 1 && (after == '\r' || after == '\n')));

                case REAnchor.REAnchorStringEnd:
                    return REAtStringEnd(str, index);

                case REAnchor.REAnchorWordBoundary:
                    return REAtWordBoundary(before, after);

                case REAnchor.REAnchorNonWordBoundary:
                    return REAtNonWordBoundary(before, after);

                default:
                    // Anchors not listed here, such as contiguous match, are accepted.
                    return true;
            }
        }
        List<Range<int>> MatchRange(REMatch match, int idx) {
            List<Range<int>> ranges = new List<Range<int>>();

      
            // With no tokens the whole pattern is one range: idx 10 and an 8-character pattern
            // give 10 to 18.
            if (match.Tokens.Count == 0) {
                ranges.Add(new Range<int>(idx, idx + match.String.Length));
                return ranges;
            }
          
            int tokenBegin = -1;
            // Token locations are read in pairs as start and end offsets within the pattern, and
            // an unpaired last start runs to the pattern's end. Example: idx 10, length 8 and
            // locations 2, 5, 6 give 12 to 15 and 16 to 18.
            foreach (var token in match.Tokens) {
                if (tokenBegin == -1) {
                    tokenBegin = token.Location;
                } else {
                    ranges.Add(new Range<int>(tokenBegin + idx, idx + token.Location));
                    tokenBegin = -1;
                }
            }
            if (tokenBegin != -1) {
                ranges.Add(new Range<int>(tokenBegin + idx, idx + match.String.Length));
            }
            return ranges;
        }
        
        /// <summary>
        /// The searcher reports positions where a needle prefix occurs. Each pattern under that
        /// prefix is then checked at idx itself, so each hit is reported once, at its own start.
        /// Anchors are checked at matchIdx plus the anchor's offset. Contiguous-match anchors are
        /// not checked.
        /// </summary>
        void SearchInternal(string str, RabinKarpSearcher<char> searcher, int prefixLength, Dictionary<string, List<REMatch>> needlesToMatches, List<Range<int>> results) {
            // The searcher takes the text as a list of characters.
            var arr = str.ToList();
            if (searcher != null) {
                foreach (var idx in searcher.Search(arr)) {
               
                    // The searcher reports prefix positions, so the prefixLength characters at idx
                    // form the dictionary key.
                    string substr = str.Substring(idx, prefixLength);
                    foreach (var match in needlesToMatches[substr]) {
                      
                        // The search window is exactly the pattern's length from idx, or whatever
                        // remains of the text, so the pattern is found only if it fits starting at
                        // idx; a pattern running past the end of the text gives -1.
                        var matchIdx = str.IndexOf(match.String.ToLower(), idx, Math.Min(match.String.Length, str.Length - idx));
                        if (matchIdx == idx) { // if found needle from string
                                             // match anchors                            
                            if (match.Anchors.Count == 0) {
                                results.AddRange(MatchRange(match, matchIdx));
                            } else {
                                bool valid = true;
                                foreach (var anchor in match.Anchors) {
                                    // One failing anchor rejects the whole match. Example: a
                                    // word-boundary anchor at Location 8 of "au final" is checked
                                    // between its last letter and the character after it.
                                    if (anchor.Anchor != REAnchor.REAnchorContiguousMatch && !REValidateAnchorInStringAtIndex(anchor.Anchor, str, matchIdx + anchor.Location)) {
                                        valid = false;
                                    }
                                }
                                if (valid) {
                                    results.AddRange(MatchRange(match, matchIdx));
                                }
                            }
                        }
                    }
                }
            }
        }
        
        public List<Range<int>> StyleCheck(string str) {
            // Lowercasing here lines the text up with the lowercased needles and patterns.
            str = str.ToLower();
            List<Range<int>> foundEntries = new List<Range<int>>();

            if (shortPrefixLength > 0) {
                SearchInternal(str, shortSearcher, (int)shortPrefixLength, shortNeedlesToMatches, foundEntries);
            }
            // Results hold all short-pattern ranges before all long-pattern ranges, in the
            // searchers' order, neither sorted nor merged; a null searcher, as before the first
            // rebuild, adds none.
            SearchInternal(str, longSearcher, (int)longPrefixLength, longNeedlesToMatches, foundEntries);
         
           return foundEntries;
        }
    }
}
