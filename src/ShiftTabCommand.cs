/*
 * Handles Shift+Tab: with no selection on a caret line matching ListItemRegex, it deletes one
 * indentation unit from the line start. In every other case the wrapped base command runs.
 */
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;

namespace talnelor
{
    /// <summary>
    /// Shift+Tab takes a list item out by one level (a tab or up to four spaces).
    /// </summary>
    public class ShiftTabCommand : BaseSnippetCommand
    {
        public ShiftTabCommand(MdEditor editor, ICommand baseCommand)
            : base(editor, baseCommand, null)
        {
        }

        public override void Execute(object parameter)
        {
            string text = CaretLineText();
            if (editor.SelectionLength == 0 && ListItemRegex.IsMatch(text))
            {
                int length = 0;
                if (text.StartsWith("\t"))
                {
                    length = 1;
                }
                else
                {
                    // Counts leading spaces up to four, stopping at the first non-space or at the
                    // line end. For example, "  - a" gives 2, so two characters are removed at
                    // line.Offset.
                    while (length < 4 && length < text.Length && text[length] == ' ')
                    {
                        length++;
                    }
                }
                DocumentLine line = CaretLine();
                editor.Document.Remove(line.Offset, length);
                return;
            }
            ExecuteBaseCommand(parameter);
        }
    }
}
