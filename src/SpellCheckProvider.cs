/*
 * Spell-checks only the lines currently laid out on screen. Each time the text view rebuilds its
 * visual lines, the error list is rebuilt from scratch and the renderer's layer is redrawn.
 * Initialize must run before Enabled is set, since checking reads the editor. Lookups, suggestions
 * and added words all go through one SpellingService.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace talnelor
{
    /// <summary>
    /// Checks the words of the visible lines whenever they are redrawn, and underlines those the
    /// SpellingService does not know.
    /// </summary>
    public class SpellCheckProvider : ISpellCheckProvider
    {
        private static readonly Regex WordRegex = new Regex(@"\p{L}+(?:['’]\p{L}+)*");
        // URLs, e-mail addresses and inline code are not words to check.
        private static readonly Regex SkippedRegex = new Regex(@"\b(?:https?://|ftp://|www\.)\S+|\S+@\S+\.\S+|`[^`]*`");

        private readonly SpellingService spellingService = new SpellingService();
        private readonly SpellCheckBackgroundRenderer spellCheckRenderer = new SpellCheckBackgroundRenderer();
        private MdEditor editor;
        private bool enabled;

        public void Initialize(MdEditor editor)
        {
            this.editor = editor;
            editor.TextArea.TextView.BackgroundRenderers.Add(spellCheckRenderer);
            // Scrolling, editing and resizing rebuild visual lines, so the errors always match
            // what is visible.
            editor.TextArea.TextView.VisualLinesChanged += (sender, e) => DoSpellCheck();
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                DoSpellCheck();
            }
        }

        private void DoSpellCheck()
        {
            TextView textView = editor.TextArea.TextView;
            // Cleared before the enabled test, so turning checking off still wipes the old
            // underlines on the next redraw.
            spellCheckRenderer.ErrorSegments.Clear();
            if (enabled)
            {
                foreach (VisualLine visualLine in textView.VisualLines)
                {
                    int start = visualLine.FirstDocumentLine.Offset;
                    // A visual line can cover several document lines, for example when folded, so
                    // the text runs from the first line's start to the last line's end.
                    string text = editor.Document.GetText(start, visualLine.LastDocumentLine.EndOffset - start);
                    // Skipped spans are blanked with spaces of equal length, so word indices stay
                    // equal to offsets in the original text.
                    text = SkippedRegex.Replace(text, match => new string(' ', match.Length));
                    foreach (Match word in WordRegex.Matches(text))
                    {
                        if (!spellingService.Spell(word.Value))
                        {
                            // Converts the index in the line text to a document offset: a word at
                            // index 5 of a line starting at 120 covers offset 125 onward.
                            spellCheckRenderer.ErrorSegments.Add(new TextSegment { StartOffset = start + word.Index, Length = word.Length });
                        }
                    }
                }
            }
            textView.InvalidateLayer(spellCheckRenderer.Layer);
        }

        public IEnumerable<TextSegment> GetSpellCheckErrors()
        {
            return spellCheckRenderer.ErrorSegments;
        }

        public IEnumerable<string> GetSpellCheckSuggestions(string word)
        {
            return spellingService.Suggestions(word);
        }

        public void Add(string word)
        {
            spellingService.Add(word);
        }

        public SpellingService SpellingService()
        {
            return spellingService;
        }

        public IEnumerable<SpellingLanguage> Languages()
        {
            return spellingService.Languages();
        }
    }
}
