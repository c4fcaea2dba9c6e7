/*
 * Picks a Hunspell dictionary, either by name or from a detected language code, and checks words
 * against its WordList. Each WordList is loaded once per DicName and cached. Words the user adds
 * go to a text file and into every cached list. While no language is set, every word counts as
 * correct and there are no suggestions.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using WeCantSpell.Hunspell;

namespace talnelor
{
    /// <summary>
    /// Checks words with the Hunspell dictionary of the chosen language. Dictionaries are the
    /// .dic/.aff pairs in the "dictionaries" folder of the settings folder or of the program's
    /// folder. Words the user adds are kept in custom_dictionary.txt in the settings folder.
    /// </summary>
    public class SpellingService
    {
        private const string DictionariesFolderName = "dictionaries";
        private const string CustomDictionaryFileName = "custom_dictionary.txt";

        private readonly Dictionary<string, WordList> wordLists = new Dictionary<string, WordList>();
        private SpellingLanguage language;
        private SpellingLanguage autoLanguage;
        private WordList wordList;

        /// <summary>
        /// The language checked against; null checks nothing.
        /// </summary>
        public SpellingLanguage Language
        {
            get { return language; }
            set
            {
                language = value;
                // Setting loads the dictionary on first use of that DicName and reuses the cached
                // list afterwards.
                wordList = value == null ? null : LoadWordList(value);
            }
        }

        /// <summary>
        /// "" for none, "auto" for the language last detected, or a dictionary's DicName.
        /// </summary>
        public void SetLanguage(string dicName)
        {
            // Reuses the last detected language, which stays null until TrySetAutoLanguage finds a
            // dictionary, so nothing is checked before then.
            if (dicName == "auto")
            {
                Language = autoLanguage;
                return;
            }
            // "" or a name with no dictionary gives null, which turns checking off.
            Language = Languages().FirstOrDefault(l => l.DicName == dicName);
        }

        /// <summary>
        /// Takes the dictionary for a detected language (three-letter code such as "eng"),
        /// preferring the user's own region; with no such dictionary nothing is checked.
        /// </summary>
        public bool TrySetAutoLanguage(string languageCode)
        {
            // Maps a three-letter code to a neutral culture, then keeps dictionaries whose DicName
            // before the first '_' or '-' equals its two-letter code. For example, "eng" gives
            // "en", matching en_US and en_GB.
            CultureInfo culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .FirstOrDefault(c => c.ThreeLetterISOLanguageName == languageCode);
            List<SpellingLanguage> candidates = culture == null
                ? new List<SpellingLanguage>()
                : Languages().Where(l => l.DicName.Split('_', '-')[0] == culture.TwoLetterISOLanguageName).ToList();

            // Prefers the dictionary for the user's own region: en_GB is chosen when the current
            // culture is en-GB. Otherwise the first candidate in PrettyName order is taken.
            autoLanguage = candidates.FirstOrDefault(l => l.DicName.Replace('_', '-') == CultureInfo.CurrentCulture.Name)
                           ?? candidates.FirstOrDefault();
            Language = autoLanguage;
            return autoLanguage != null;
        }

        public string CurrentAutoLanguageName()
        {
            return autoLanguage == null ? "" : autoLanguage.PrettyName;
        }

        public IEnumerable<SpellingLanguage> Languages()
        {
            // The settings folder is listed first. When both folders hold the same DicName,
            // grouping keeps order and First takes the settings-folder copy. A .dic without a
            // matching .aff is ignored.
            return DictionaryFolders()
                .Where(Directory.Exists)
                .SelectMany(folder => Directory.GetFiles(folder, "*.dic"))
                .Where(dicPath => File.Exists(Path.ChangeExtension(dicPath, ".aff")))
                .GroupBy(dicPath => Path.GetFileNameWithoutExtension(dicPath))
                .Select(dics => new SpellingLanguage { DicName = dics.Key, PrettyName = PrettyName(dics.Key), DicPath = dics.First() })
                .OrderBy(l => l.PrettyName)
                .ToList();
        }

        public bool Spell(string word)
        {
            // With no word list every word passes, so nothing gets underlined.
            return wordList == null || wordList.Check(word);
        }

        public IEnumerable<string> Suggestions(string word)
        {
            return wordList == null ? Enumerable.Empty<string>() : wordList.Suggest(word);
        }

        public void Add(string word)
        {
            Directory.CreateDirectory(Settings.UserSettings.SettingsFolder());
            File.AppendAllText(CustomDictionaryFile(), word + "\n");
            // The word is added to every cached list, so switching languages keeps it. Lists
            // created later pick it up from the file.
            foreach (WordList list in wordLists.Values)
            {
                list.Add(word);
            }
        }

        private static IEnumerable<string> DictionaryFolders()
        {
            yield return Path.Combine(Settings.UserSettings.SettingsFolder(), DictionariesFolderName);
            yield return Path.Combine(Utility.AssemblyFolder(), DictionariesFolderName);
        }

        private static string CustomDictionaryFile()
        {
            return Path.Combine(Settings.UserSettings.SettingsFolder(), CustomDictionaryFileName);
        }

        private static string PrettyName(string dicName)
        {
            try
            {
                // Turns "en_US" into the culture name "en-US" and uses its display name. Names
                // that are not cultures are shown as they are.
                return new CultureInfo(dicName.Replace('_', '-')).DisplayName;
            }
            catch (CultureNotFoundException)
            {
                return dicName;
            }
        }

        private WordList LoadWordList(SpellingLanguage spellingLanguage)
        {
            WordList list;
            // Custom words are read from the file only when a list is first created; later
            // additions reach it through Add.
            if (!wordLists.TryGetValue(spellingLanguage.DicName, out list))
            {
                list = WordList.CreateFromFiles(spellingLanguage.DicPath, Path.ChangeExtension(spellingLanguage.DicPath, ".aff"));
                if (File.Exists(CustomDictionaryFile()))
                {
                    foreach (string word in File.ReadAllLines(CustomDictionaryFile()).Where(w => w.Length > 0))
                    {
                        list.Add(word);
                    }
                }
                wordLists[spellingLanguage.DicName] = list;
            }
            return list;
        }
    }
}
