using System;
using System.Linq;
using System.Media;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;

namespace talnelor
{
    /// <summary>
    /// Text commands of the editor (emphasis, lists, quotes, headers, footnotes, moving lines and
    /// sections) and the find bar of the main window.
    /// </summary>
    public static class EditorUtilities
    {
        // A list marker at the start of a line, after any indentation: "- [ ] ", "- [x] ", "- ",
        // "* ", "+ ", "1. " or "1) ".
        private const string listMarkerPattern = @"^(\s*)([-*+] \[[ xX]\] |[-*+] |\d+[.)] )";

        public static bool IsCaretInTable(MdEditor editor)
        {
            DocumentLine line = editor.Document.GetLineByOffset(editor.CaretOffset);
            if (!MarkDownTable.IsTableLine(editor.Document.GetText(line.Offset, line.Length))) {
                return false;
            }
            DocumentLine first = line;
            while (first.PreviousLine != null && MarkDownTable.IsTableLine(editor.Document.GetText(first.PreviousLine.Offset, first.PreviousLine.Length))) {
                first = first.PreviousLine;
            }
            // A table is a run of lines holding '|' whose second line is the alignment row.
            DocumentLine second = first.NextLine;
            return second != null && MarkDownTable.IsSeparatorLine(editor.Document.GetText(second.Offset, second.Length));
        }

        /// <summary>
        /// Beeps and returns false, the result of a command that could not run.
        /// </summary>
        public static bool ErrorBeep()
        {
            SystemSounds.Beep.Play();
            return false;
        }

        /// <summary>
        /// Wraps the selection in markup ("**", "*", "`", "==", "***"), or, with toggle set, removes
        /// it when the selection is already wrapped (inside or just outside the selection).
        /// With no selection the markup pair is inserted and the caret put between.
        /// </summary>
        public static void AddRemoveText(MdEditor editor, string markup, bool toggle)
        {
            TextDocument document = editor.Document;
            int start = editor.SelectionStart;
            int length = editor.SelectionLength;
            string selected = document.GetText(start, length);

            if (toggle && selected.Length >= 2 * markup.Length && selected.StartsWith(markup, StringComparison.Ordinal) && selected.EndsWith(markup, StringComparison.Ordinal)) {
                string inner = selected.Substring(markup.Length, selected.Length - 2 * markup.Length);
                document.Replace(start, length, inner);
                editor.Select(start, inner.Length);
                return;
            }
            if (toggle && start >= markup.Length && start + length + markup.Length <= document.TextLength
                && document.GetText(start - markup.Length, markup.Length) == markup
                && document.GetText(start + length, markup.Length) == markup) {
                document.Replace(start - markup.Length, length + 2 * markup.Length, selected);
                editor.Select(start - markup.Length, length);
                return;
            }
            document.Replace(start, length, markup + selected + markup);
            editor.Select(start + markup.Length, length);
        }

        /// <summary>
        /// Renames the footnote oldName to name in its references, and sets the text of its
        /// definition line "[^name]:text".
        /// </summary>
        public static void updateFootNote(MdEditor editor, string oldName, string name, string text)
        {
            string body = editor.Document.Text;
            string definitionPattern = @"^\[\^" + Regex.Escape(oldName) + @"\]:.*$";
            string updated = Regex.Replace(body, definitionPattern, m => string.Format("[^{0}]:{1}", name, text), RegexOptions.Multiline);
            updated = updated.Replace(string.Format("[^{0}]", oldName), string.Format("[^{0}]", name));
            if (updated != body) {
                editor.Document.Replace(0, body.Length, updated);
            }
        }

        /// <summary>
        /// Makes an unordered list of the selected lines.
        /// </summary>
        public static void ConvertSelectionToList(MdEditor editor)
        {
            TransformSelectedLines(editor, line => ListLine(line, ListMode.Unordered, 0));
        }

        /// <summary>
        /// Makes a list of the given kind of the selected lines; when every non-empty one already
        /// is, the list markers are removed instead.
        /// </summary>
        public static void ToggleSelectionToList(MdEditor editor, ListMode mode)
        {
            bool remove = SelectedLines(editor).Where(l => l.Trim().Length > 0).All(l => ListModeOf(l) == mode);
            int number = 0;
            TransformSelectedLines(editor, line => remove ? Regex.Replace(line, listMarkerPattern, "$1") : ListLine(line, mode, line.Trim().Length > 0 ? ++number : number));
        }

        /// <summary>
        /// Returns the line with its list marker set to the given kind; number counts ordered items.
        /// Empty lines stay empty.
        /// </summary>
        internal static string ListLine(string line, ListMode mode, int number)
        {
            if (line.Trim().Length == 0) {
                return line;
            }
            string marker = mode == ListMode.Task ? "- [ ] " : mode == ListMode.Ordered ? number + ". " : "- ";
            Match match = Regex.Match(line, listMarkerPattern);
            if (match.Success) {
                return match.Groups[1].Value + marker + line.Substring(match.Length);
            }
            int indent = line.Length - line.TrimStart().Length;
            return line.Substring(0, indent) + marker + line.Substring(indent);
        }

        private static ListMode? ListModeOf(string line)
        {
            Match match = Regex.Match(line, listMarkerPattern);
            if (!match.Success) {
                return null;
            }
            string marker = match.Groups[2].Value;
            if (marker.Contains("[")) {
                return ListMode.Task;
            }
            return char.IsDigit(marker[0]) ? ListMode.Ordered : ListMode.Unordered;
        }

        public static void InsertBlockQuote(MdEditor editor)
        {
            TransformSelectedLines(editor, line => "> " + line);
        }

        /// <summary>
        /// Quotes the selected lines, or unquotes them when every non-empty one is quoted.
        /// </summary>
        public static void ToggleSelectionBlockQuote(MdEditor editor)
        {
            bool remove = SelectedLines(editor).Where(l => l.Trim().Length > 0).All(l => l.StartsWith(">", StringComparison.Ordinal));
            TransformSelectedLines(editor, line => remove ? Regex.Replace(line, "^> ?", "") : "> " + line);
        }

        /// <summary>
        /// Checks the unchecked tasks of the selected lines and unchecks the checked ones.
        /// </summary>
        public static void ToggleTaskCompletion(MdEditor editor)
        {
            TransformSelectedLines(editor, line => Regex.Replace(line, @"^(\s*[-*+] \[)([ xX])(\])", m => m.Groups[1].Value + (m.Groups[2].Value == " " ? "x" : " ") + m.Groups[3].Value));
        }

        /// <summary>
        /// Removes the header marks of the selected lines.
        /// </summary>
        public static void SetBodyText(MdEditor editor)
        {
            TransformSelectedLines(editor, line => Regex.Replace(line, @"^#{1,6}(\s+|$)", ""));
        }

        private static string[] SelectedLines(MdEditor editor)
        {
            TextDocument document = editor.Document;
            DocumentLine firstLine, lastLine;
            SelectedLineRange(editor, out firstLine, out lastLine);
            int first = firstLine.LineNumber, last = lastLine.LineNumber;
            return Enumerable.Range(first, last - first + 1)
                .Select(n => document.GetText(document.GetLineByNumber(n).Offset, document.GetLineByNumber(n).Length))
                .ToArray();
        }

        /// <summary>
        /// Replaces each line the selection touches by transform(line), as one undo step.
        /// </summary>
        private static void TransformSelectedLines(MdEditor editor, Func<string, string> transform)
        {
            TextDocument document = editor.Document;
            DocumentLine firstLine, lastLine;
            SelectedLineRange(editor, out firstLine, out lastLine);
            int first = firstLine.LineNumber, last = lastLine.LineNumber;
            document.BeginUpdate();
            for (int n = first; n <= last; n++) {
                DocumentLine line = document.GetLineByNumber(n);
                string text = document.GetText(line.Offset, line.Length);
                string changed = transform(text);
                if (changed != text) {
                    document.Replace(line.Offset, line.Length, changed);
                }
            }
            document.EndUpdate();
        }

        /// <summary>
        /// Selects the next match of pattern (the previous one for a RightToLeft pattern), going
        /// round the end of the text; a selection that is itself a match is skipped. Returns
        /// whether there is a match.
        /// </summary>
        public static bool Find(MdEditor editor, Regex pattern)
        {
            string text = editor.Text;
            bool backward = (pattern.Options & RegexOptions.RightToLeft) != 0;
            int start = editor.SelectionStart;
            if (!backward && editor.SelectionLength > 0) {
                Match current = pattern.Match(text, start, editor.SelectionLength);
                if (current.Success && current.Index == start && current.Length == editor.SelectionLength) {
                    start += editor.SelectionLength;
                }
            }
            Match match = pattern.Match(text, start);
            if (!match.Success) {
                match = pattern.Match(text, backward ? text.Length : 0);
            }
            if (!match.Success) {
                return false;
            }
            editor.Select(match.Index, match.Length);
            TextLocation location = editor.Document.GetLocation(match.Index);
            editor.ScrollTo(location.Line, location.Column);
            return true;
        }

        public static int FindCount(MdEditor editor, Regex pattern)
        {
            return pattern.Matches(editor.Text).Count;
        }

        /// <summary>
        /// Replaces the selection when it is a match, then selects the next match.
        /// </summary>
        public static void Replace(MdEditor editor, Regex pattern, string replacement)
        {
            if (editor.SelectionLength > 0) {
                Match current = pattern.Match(editor.Text, editor.SelectionStart, editor.SelectionLength);
                if (current.Success && current.Index == editor.SelectionStart && current.Length == editor.SelectionLength) {
                    editor.Document.Replace(editor.SelectionStart, editor.SelectionLength, replacement);
                    editor.Select(current.Index + replacement.Length, 0);
                }
            }
            Find(editor, pattern);
        }

        /// <summary>
        /// Replaces every match, as one undo step.
        /// </summary>
        public static void ReplaceAll(MdEditor editor, Regex pattern, string replacement)
        {
            TextDocument document = editor.Document;
            Match[] matches = pattern.Matches(editor.Text).Cast<Match>().OrderByDescending(m => m.Index).ToArray();
            document.BeginUpdate();
            foreach (Match match in matches) {
                document.Replace(match.Index, match.Length, replacement);
            }
            document.EndUpdate();
        }

        /// <summary>
        /// Swaps the selected lines (or the caret's line) with the line above.
        /// </summary>
        public static void MoveSegmentUp(MdEditor editor)
        {
            TextDocument document = editor.Document;
            DocumentLine first, last;
            SelectedLineRange(editor, out first, out last);
            DocumentLine previous = first.PreviousLine;
            if (previous == null) {
                ErrorBeep();
                return;
            }
            string block = document.GetText(first.Offset, last.EndOffset - first.Offset);
            string delimiter = document.GetText(previous.EndOffset, previous.DelimiterLength);
            string previousText = document.GetText(previous.Offset, previous.Length);
            int shift = previous.Length + delimiter.Length;
            int selectionStart = editor.SelectionStart, selectionLength = editor.SelectionLength;
            document.Replace(previous.Offset, last.EndOffset - previous.Offset, block + delimiter + previousText);
            editor.Select(selectionStart - shift, selectionLength);
        }

        /// <summary>
        /// Swaps the selected lines (or the caret's line) with the line below.
        /// </summary>
        public static void MoveSegmentDown(MdEditor editor)
        {
            TextDocument document = editor.Document;
            DocumentLine first, last;
            SelectedLineRange(editor, out first, out last);
            DocumentLine next = last.NextLine;
            if (next == null) {
                ErrorBeep();
                return;
            }
            string block = document.GetText(first.Offset, last.EndOffset - first.Offset);
            string delimiter = document.GetText(last.EndOffset, last.DelimiterLength);
            string nextText = document.GetText(next.Offset, next.Length);
            int shift = next.Length + delimiter.Length;
            int selectionStart = editor.SelectionStart, selectionLength = editor.SelectionLength;
            document.Replace(first.Offset, next.EndOffset - first.Offset, nextText + delimiter + block);
            editor.Select(selectionStart + shift, selectionLength);
        }

        private static void SelectedLineRange(MdEditor editor, out DocumentLine first, out DocumentLine last)
        {
            first = editor.Document.GetLineByOffset(editor.SelectionStart);
            last = editor.Document.GetLineByOffset(editor.SelectionStart + editor.SelectionLength);
            // A selection ending at the start of a line does not take that line in.
            if (editor.SelectionLength > 0 && last.Offset == editor.SelectionStart + editor.SelectionLength && last != first) {
                last = last.PreviousLine;
            }
        }

        /// <summary>
        /// Scrolls the editor so the line holding offset is at the top of the view.
        /// </summary>
        public static void ScrollToOffset(MdEditor editor, int offset)
        {
            DocumentLine line = editor.Document.GetLineByOffset(Math.Min(offset, editor.Document.TextLength));
            editor.ScrollToVerticalOffset(editor.TextArea.TextView.GetVisualTopByDocumentLine(line.LineNumber));
        }

        /// <summary>
        /// Moves the text [start, start + length) to newPos, an offset in the text as it was before
        /// the move, as one undo step.
        /// </summary>
        public static void MoveBlock(MdEditor editor, int start, int length, int newPos)
        {
            string text = editor.Document.Text;
            string moved = MoveText(text, start, length, newPos);
            // Only the part between the first and the last changed character is replaced.
            int prefix = 0;
            while (prefix < text.Length && prefix < moved.Length && text[prefix] == moved[prefix]) {
                prefix++;
            }
            int suffix = 0;
            while (suffix < text.Length - prefix && suffix < moved.Length - prefix && text[text.Length - 1 - suffix] == moved[moved.Length - 1 - suffix]) {
                suffix++;
            }
            if (prefix < text.Length || prefix < moved.Length) {
                editor.Document.Replace(prefix, text.Length - prefix - suffix, moved.Substring(prefix, moved.Length - prefix - suffix));
            }
        }

        /// <summary>
        /// The text with [start, start + length) moved to newPos (pre-move offset). A block (a
        /// section) always lands as whole lines: the last section, which has no line break of its
        /// own, takes one along, and a block put after such a last line gets one before it.
        /// </summary>
        internal static string MoveText(string text, int start, int length, int newPos)
        {
            if (newPos >= start && newPos <= start + length) {
                return text;
            }
            string newLine = text.Contains("\r\n") ? "\r\n" : "\n";
            string block = text.Substring(start, length);
            string rest = text.Remove(start, length);
            int position = newPos > start ? newPos - length : newPos;
            if (!block.EndsWith("\n", StringComparison.Ordinal)) {
                block += newLine;
                if (rest.EndsWith(newLine, StringComparison.Ordinal)) {
                    rest = rest.Substring(0, rest.Length - newLine.Length);
                    position = Math.Min(position, rest.Length);
                }
            }
            if (position == rest.Length && rest.Length > 0 && !rest.EndsWith("\n", StringComparison.Ordinal)) {
                rest += newLine;
                position = rest.Length;
            }
            return rest.Insert(position, block);
        }
    }
}
