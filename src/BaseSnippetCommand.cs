using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Snippets;

namespace talnelor
{
    /// <summary>
    /// Base of the editor's key commands (Enter, Shift+Enter, Tab, Shift+Tab, Space). Each wraps
    /// the AvalonEdit command that the key had, and falls back on it.
    /// </summary>
    public abstract class BaseSnippetCommand : ICommand
    {
        // indent, bullet or number, spacing, task box: "  - ", "3. ", "- [x] "
        protected static readonly Regex ListItemRegex = new Regex(@"^(\s*)(?:([-*+])|(\d{1,9})([.)]))(\s+)(\[[ xX]\]\s+)?");

        protected readonly MdEditor editor;
        protected readonly ICommand baseCommand;
        protected readonly SnippetManager snippetManager;

        protected BaseSnippetCommand(MdEditor editor, ICommand baseCommand, SnippetManager snippetManager)
        {
            this.editor = editor;
            this.baseCommand = baseCommand;
            this.snippetManager = snippetManager;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public abstract void Execute(object parameter);

        protected void ExecuteBaseCommand(object parameter)
        {
            if (baseCommand != null)
            {
                baseCommand.Execute(parameter);
            }
        }

        protected DocumentLine CaretLine()
        {
            return editor.Document.GetLineByOffset(editor.CaretOffset);
        }

        protected string CaretLineText()
        {
            DocumentLine line = CaretLine();
            return editor.Document.GetText(line.Offset, line.Length);
        }

        /// <summary>
        /// When the word before the caret is a snippet's abbreviation, replaces it with the
        /// snippet.
        /// </summary>
        protected bool ExpandSnippet()
        {
            if (snippetManager == null || editor.SelectionLength > 0)
            {
                return false;
            }

            int end = editor.CaretOffset;
            int start = end;
            while (start > 0 && !char.IsWhiteSpace(editor.Document.GetCharAt(start - 1)))
            {
                start--;
            }
            string word = editor.Document.GetText(start, end - start);
            SnippetDefinition snippet = snippetManager.Snippets.FirstOrDefault(s => s.Abbreviation == word);
            if (word.Length == 0 || snippet == null)
            {
                return false;
            }

            editor.Document.Remove(start, word.Length);
            editor.CaretOffset = start;
            editor.insertSnippet(snippet.Replacement);
            return true;
        }

        /// <summary>
        /// A footnote reference "[^$name$]": once it is filled in, the editor adds its definition
        /// at the end of the text.
        /// </summary>
        public static bool isFootNoteSnippet(Snippet snippet)
        {
            var elements = snippet.Elements;
            return elements.Count == 3
                && elements[0] is SnippetTextElement && ((SnippetTextElement)elements[0]).Text == "[^"
                && elements[1] is SnippetReplaceableTextElement
                && elements[2] is SnippetTextElement && ((SnippetTextElement)elements[2]).Text == "]";
        }
    }
}
