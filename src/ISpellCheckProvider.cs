/*
 * Declares a spell checker tied to an MdEditor: misspelled text segments, suggestions for a word,
 * added words, its spelling service and languages.
 */
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;

namespace talnelor
{
    public interface ISpellCheckProvider
    {
        void Initialize(MdEditor editor);

        bool Enabled { get; set; }

        IEnumerable<TextSegment> GetSpellCheckErrors();

        IEnumerable<string> GetSpellCheckSuggestions(string word);

        void Add(string word);

        SpellingService SpellingService();

        IEnumerable<SpellingLanguage> Languages();
    }
}
