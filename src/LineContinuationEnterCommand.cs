using System.Text.RegularExpressions;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;

namespace talnelor
{
    /// <summary>
    /// Enter on a list item or a quote starts the next item or quote line; Enter on an empty item
    /// ends the list.
    /// </summary>
    public class LineContinuationEnterCommand : BaseSnippetCommand
    {
        private static readonly Regex QuoteRegex = new Regex(@"^\s*(?:>\s?)+");

        public LineContinuationEnterCommand(MdEditor editor, ICommand baseCommand)
            : base(editor, baseCommand, null)
        {
        }

        /// <summary>
        /// What the next line starts with: null when the line is no list item or quote or the
        /// caret (at caretColumn) is not past its marker, "" when it holds only the marker.
        /// </summary>
        public static string LineContinuation(string lineText, int caretColumn = int.MaxValue)
        {
            Match item = ListItemRegex.Match(lineText);
            Match match = item.Success ? item : QuoteRegex.Match(lineText);
            if (!match.Success || caretColumn < match.Length)
            {
                return null;
            }
            if (lineText.Substring(match.Length).Trim().Length == 0)
            {
                return "";
            }
            if (!item.Success)
            {
                return match.Value;
            }

            string marker = item.Groups[2].Success
                ? item.Groups[2].Value
                : (int.Parse(item.Groups[3].Value) + 1) + item.Groups[4].Value;
            string task = item.Groups[6].Success ? "[ ]" + item.Groups[6].Value.Substring(3) : "";
            return item.Groups[1].Value + marker + item.Groups[5].Value + task;
        }

        public override void Execute(object parameter)
        {
            string continuation = editor.SelectionLength == 0 ? LineContinuation(CaretLineText(), editor.CaretOffset - CaretLine().Offset) : null;
            if (continuation == null)
            {
                ExecuteBaseCommand(parameter);
            }
            else if (continuation.Length == 0)
            {
                DocumentLine line = CaretLine();
                editor.Document.Remove(line.Offset, line.Length);
            }
            else
            {
                int offset = editor.CaretOffset;
                editor.Document.Insert(offset, "\n" + continuation);
                editor.CaretOffset = offset + continuation.Length + 1;
            }
            editor.RaiseEnterKeyPressed();
            editor.EnsureCaretAndScrollPosition();
        }
    }
}
