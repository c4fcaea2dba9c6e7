/*
 * Finds the run of lines around the caret that contain '|', splits them into trimmed cells with
 * the second line read as column alignments, and records which cell and which character the caret
 * is in. Format rebuilds every line padded to the widest cell of each column and works out where
 * the caret lands in the new text. toEditor then swaps that text in over the old span. Each table
 * command goes through Edit, which reads the table afresh, applies one change to rows, alignments
 * or the caret fields, and writes it back, so no table state carries over between commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;

namespace talnelor
{
    /// <summary>
    /// The Markdown table around the caret: read from the editor (fromEditor), edited (rows,
    /// columns, alignment) and written back aligned in columns (toEditor). The caret keeps its
    /// cell and its place in the cell.
    /// </summary>
    public class MarkDownTable
    {
        /// <summary>
        /// Each command here is handled by the matching Execute method below, which changes the
        /// table through Edit.
        /// </summary>
        public static RoutedCommand InsertColumnLeft = new RoutedCommand();
        public static RoutedCommand InsertColumnRight = new RoutedCommand();
        public static RoutedCommand InsertRowAbove = new RoutedCommand();
        public static RoutedCommand InsertRowBelow = new RoutedCommand();
        public static RoutedCommand AlignLeft = new RoutedCommand();
        public static RoutedCommand AlignCenter = new RoutedCommand();
        public static RoutedCommand AlignRight = new RoutedCommand();
        public static RoutedCommand DeleteColumn = new RoutedCommand();
        public static RoutedCommand DeleteRow = new RoutedCommand();
        public static RoutedCommand Reformat = new RoutedCommand();

        /// <summary>
        /// Matches an alignment row such as "|:--|--:|" or "--- | :-:": cells of dashes with an
        /// optional colon at either end, with optional outer pipes.
        /// </summary>
        private const string separatorPattern = @"^\s*\|?\s*:?-+:?\s*(\|\s*:?-+:?\s*)*\|?\s*$";

        internal enum Alignment { None, Left, Center, Right }

        private MdEditor editor;
        // rows[0] is the header; the alignment row is kept in alignments.
        private List<List<string>> rows;
        private List<Alignment> alignments;
        /// <summary>
        /// The document span the table occupies, from the first line's start to the last line's end
        /// without its line ending; toEditor replaces exactly this span.
        /// </summary>
        private int tableOffset;
        private int tableLength;
        /// <summary>
        /// The first line's line ending, used to join the rewritten lines; "\n" when the first line
        /// has none, as for a one-line table at the end of the document.
        /// </summary>
        private string newLine;
        /// <summary>
        /// caretRow indexes rows (0 is the header); caretOnSeparator marks the caret on the
        /// alignment row, which has no entry in rows; caretColumn is the cell index and caretInCell
        /// the character offset inside the cell's trimmed content.
        /// </summary>
        private int caretRow;
        private bool caretOnSeparator;
        private int caretColumn;
        private int caretInCell;

        public MarkDownTable(MdEditor editor)
        {
            this.editor = editor;
        }

        internal static bool IsTableLine(string line)
        {
            // Any line holding a '|' counts, so the table is the whole unbroken run of such lines
            // around the caret.
            return line.Contains("|");
        }

        internal static bool IsSeparatorLine(string line)
        {
            return Regex.IsMatch(line, separatorPattern);
        }

        /// <summary>
        /// Reads the table holding the caret. Returns false when the caret is not in a table.
        /// </summary>
        public bool fromEditor(MdEditor editor)
        {
            if (!EditorUtilities.IsCaretInTable(editor)) {
                return false;
            }
            TextDocument document = editor.Document;
            DocumentLine caretLine = document.GetLineByOffset(editor.CaretOffset);
            DocumentLine first = caretLine;
            // Walks up, and then down, from the caret line while the neighbouring line contains
            // '|'.
            while (first.PreviousLine != null && IsTableLine(document.GetText(first.PreviousLine.Offset, first.PreviousLine.Length))) {
                first = first.PreviousLine;
            }
            DocumentLine last = caretLine;
            while (last.NextLine != null && IsTableLine(document.GetText(last.NextLine.Offset, last.NextLine.Length))) {
                last = last.NextLine;
            }
            List<string> lines = new List<string>();
            for (DocumentLine line = first; line != last.NextLine; line = line.NextLine) {
                lines.Add(document.GetText(line.Offset, line.Length));
            }
            tableOffset = first.Offset;
            tableLength = last.EndOffset - first.Offset;
            newLine = first.DelimiterLength > 0 ? document.GetText(first.EndOffset, first.DelimiterLength) : "\n";
            // The caret goes in as a line index within the table and a column within its line,
            // which Parse maps to a cell.
            Parse(lines, caretLine.LineNumber - first.LineNumber, editor.CaretOffset - caretLine.Offset);
            return true;
        }

        /// <summary>
        /// Writes the table back in place, aligned; with keepCaret the caret goes back to its cell.
        /// Nothing is written when the text is already so.
        /// </summary>
        public void toEditor(MdEditor editor, bool keepCaret)
        {
            int caretLine, caretColumnInLine;
            string[] lines = Format(out caretLine, out caretColumnInLine);
            string text = string.Join(newLine, lines);
            // Comparing first leaves the document untouched when the table is already formatted.
            if (text != editor.Document.GetText(tableOffset, tableLength)) {
                editor.Document.Replace(tableOffset, tableLength, text);
                // Kept current so a later toEditor on this instance replaces the new text's span.
                tableLength = text.Length;
            }
            if (keepCaret && lines.Length > 0) {
                editor.CaretOffset = tableOffset + lines.Take(caretLine).Sum(l => l.Length + newLine.Length) + caretColumnInLine;
            }
        }

        /// <summary>
        /// Reads the table lines (header, alignment row, body) and the caret's cell from its line
        /// index and column in that line.
        /// </summary>
        internal void Parse(IList<string> lines, int caretLineIndex, int caretColumnInLine)
        {
            rows = new List<List<string>>();
            alignments = new List<Alignment>();
            caretOnSeparator = caretLineIndex == 1;
            caretRow = caretLineIndex <= 1 ? 0 : caretLineIndex - 1;
            for (int i = 0; i < lines.Count; i++) {
                List<int> starts;
                List<string> cells = SplitCells(lines[i], out starts);
                int caretCell = -1;
                if (i == caretLineIndex) {
                    caretCell = 0;
                    // The caret's cell is the last one starting at or before its column; a caret
                    // before the first cell's start falls into cell 0.
                    while (caretCell + 1 < starts.Count && starts[caretCell + 1] <= caretColumnInLine) {
                        caretCell++;
                    }
                    caretColumn = caretCell;
                }
                List<string> row = new List<string>();
                for (int c = 0; c < cells.Count; c++) {
                    string raw = cells[c];
                    string content = raw.Trim();
                    // For "| ab |" with the caret before the 'b' (column 3), the cell " ab "
                    // starts at 1 with 1 leading space, so caretInCell is 3-1-1 = 1.
                    int leading = raw.Length - raw.TrimStart().Length;
                    if (c == caretCell) {
                        caretInCell = Math.Max(0, caretColumnInLine - starts[c] - leading);
                        // Spaces typed after the content, up to the caret, are kept.
                        if (caretInCell > content.Length && leading + caretInCell <= raw.Length) {
                            content = raw.Substring(leading, caretInCell);
                        }
                        caretInCell = Math.Min(caretInCell, content.Length);
                    }
                    row.Add(content);
                }
                // The second table line is taken as alignments whatever it holds; its cells never
                // enter rows.
                if (i == 1) {
                    alignments = row.Select(ParseAlignment).ToList();
                }
                else {
                    rows.Add(row);
                }
            }
        }

        private static Alignment ParseAlignment(string cell)
        {
            bool left = cell.StartsWith(":", StringComparison.Ordinal);
            bool right = cell.EndsWith(":", StringComparison.Ordinal);
            // ":-:" gives Center, ":--" Left, "--:" Right and plain dashes None.
            return left && right ? Alignment.Center : left ? Alignment.Left : right ? Alignment.Right : Alignment.None;
        }

        /// <summary>
        /// The cells of a line split at unescaped '|', without the outer pipes, each with its
        /// start column in the line.
        /// </summary>
        private static List<string> SplitCells(string line, out List<int> starts)
        {
            List<string> cells = new List<string>();
            starts = new List<int>();
            int cellStart = 0;
            for (int i = 0; i <= line.Length; i++) {
                // A '|' right after a backslash is content, so "a \| b" stays one cell.
                if (i == line.Length || (line[i] == '|' && (i == 0 || line[i - 1] != '\\'))) {
                    cells.Add(line.Substring(cellStart, i - cellStart));
                    starts.Add(cellStart);
                    cellStart = i + 1;
                }
            }
            // A leading outer pipe leaves an empty cell before it, which is dropped; e.g. "| a | b
            // |" splits into "", " a ", " b ", "" and keeps " a " and " b " with starts 1 and 5.
            if (line.TrimStart().StartsWith("|", StringComparison.Ordinal)) {
                cells.RemoveAt(0);
                starts.RemoveAt(0);
            }
            // The trailing pipe's empty cell is dropped only when another cell remains and that
            // pipe is not escaped.
            if (cells.Count > 1 && line.TrimEnd().EndsWith("|", StringComparison.Ordinal) && !line.TrimEnd().EndsWith("\\|", StringComparison.Ordinal)) {
                cells.RemoveAt(cells.Count - 1);
                starts.RemoveAt(starts.Count - 1);
            }
            return cells;
        }

        /// <summary>
        /// The table as lines "| a   | b |", every column as wide as its widest cell (at least 3),
        /// with the caret's line index and column in its line. No rows or no columns give no lines.
        /// </summary>
        internal string[] Format(out int caretLine, out int caretColumnInLine)
        {
            // Rows may differ in cell count; the longest row or the alignment row sets the column
            // count, and shorter ones are padded with empty cells and None.
            int columns = Math.Max(alignments.Count, rows.Count == 0 ? 0 : rows.Max(r => r.Count));
            caretLine = 0;
            caretColumnInLine = 0;
            if (rows.Count == 0 || columns == 0) {
                return new string[0];
            }
            while (alignments.Count < columns) {
                alignments.Add(Alignment.None);
            }
            foreach (List<string> row in rows) {
                while (row.Count < columns) {
                    row.Add("");
                }
            }
            // Widths never drop below 3, so the alignment row can hold ":-:".
            int[] widths = Enumerable.Range(0, columns).Select(c => Math.Max(3, rows.Max(r => r[c].Length))).ToArray();
            // Clamped because a command may have removed the caret's row or column.
            int targetRow = Math.Min(caretRow, rows.Count - 1);
            int targetColumn = Math.Min(caretColumn, columns - 1);

            List<string> lines = new List<string>();
            for (int r = 0; r < rows.Count; r++) {
                StringBuilder line = new StringBuilder("|");
                for (int c = 0; c < columns; c++) {
                    string cell = rows[r][c];
                    int padding = widths[c] - cell.Length;
                    // Right puts all padding before the cell and Center half of it rounded down,
                    // so the odd space goes after; e.g. "a" centred in width 4 gives "|  a   |".
                    int before = alignments[c] == Alignment.Right ? padding : alignments[c] == Alignment.Center ? padding / 2 : 0;
                    line.Append(' ').Append(' ', before);
                    if (r == targetRow && c == targetColumn && !caretOnSeparator) {
                        caretLine = r == 0 ? 0 : r + 1;
                        caretColumnInLine = line.Length + Math.Min(caretInCell, cell.Length);
                    }
                    line.Append(cell).Append(' ', padding - before).Append(" |");
                }
                lines.Add(line.ToString());
                if (r == 0) {
                    lines.Add(SeparatorLine(widths, targetColumn, ref caretLine, ref caretColumnInLine));
                }
            }
            return lines.ToArray();
        }

        private string SeparatorLine(int[] widths, int targetColumn, ref int caretLine, ref int caretColumnInLine)
        {
            StringBuilder line = new StringBuilder("|");
            for (int c = 0; c < widths.Length; c++) {
                line.Append(' ');
                if (caretOnSeparator && c == targetColumn) {
                    caretLine = 1;
                    caretColumnInLine = line.Length + Math.Min(caretInCell, widths[c]);
                }
                Alignment alignment = alignments[c];
                // Colons count toward the width so the row stays as wide as the cells: width 3
                // gives ":-:", ":--", "--:" or "---".
                int dashes = widths[c] - (alignment == Alignment.Center ? 2 : alignment == Alignment.None ? 0 : 1);
                line.Append(alignment == Alignment.Left || alignment == Alignment.Center ? ":" : "")
                    .Append('-', dashes)
                    .Append(alignment == Alignment.Right || alignment == Alignment.Center ? ":" : "")
                    .Append(" |");
            }
            return line.ToString();
        }

        internal void InsertColumnAt(int column)
        {
            foreach (List<string> row in rows) {
                // Clamping lets a column be added past the end of a short row; the caret moves to
                // the start of the new empty cell.
                row.Insert(Math.Min(column, row.Count), "");
            }
            alignments.Insert(Math.Min(column, alignments.Count), Alignment.None);
            caretColumn = column;
            caretInCell = 0;
        }

        internal void RemoveColumn(int column)
        {
            // Only rows long enough lose a cell; the caret moves to the column on the left, or
            // stays at 0.
            foreach (List<string> row in rows.Where(r => column < r.Count)) {
                row.RemoveAt(column);
            }
            if (column < alignments.Count) {
                alignments.RemoveAt(column);
            }
            caretColumn = Math.Max(0, column - 1);
            caretInCell = 0;
        }

        internal void InsertRowAt(int row)
        {
            // The new row starts empty and Format pads it to full width; inserting at index 0 puts
            // it in the header position.
            rows.Insert(row, new List<string>());
            caretRow = row;
            caretOnSeparator = false;
            caretInCell = 0;
        }

        internal void RemoveRow(int row)
        {
            // Removing the only row leaves none, so Format returns no lines and toEditor writes an
            // empty string over the table without moving the caret.
            rows.RemoveAt(row);
            caretRow = Math.Max(0, Math.Min(row, rows.Count - 1));
            caretInCell = 0;
        }

        internal void SetAlignment(int column, Alignment alignment)
        {
            // Grows the alignment list so a column past the alignment row's cells can still be
            // aligned.
            while (alignments.Count <= column) {
                alignments.Add(Alignment.None);
            }
            alignments[column] = alignment;
        }

        private void Edit(Action change)
        {
            // The table is read fresh for each command, so the caret fields follow the current
            // caret; outside a table nothing happens.
            if (fromEditor(editor)) {
                change();
                toEditor(editor, true);
            }
        }

        public void ExecuteInsertColumnLeft(object sender, ExecutedRoutedEventArgs e)
        {
            Edit(() => InsertColumnAt(caretColumn));
        }

        public void ExecuteInsertColumnRight(object sender, ExecutedRoutedEventArgs e)
        {
            Edit(() => InsertColumnAt(caretColumn + 1));
        }

        public void ExecuteInsertRowAbove(object sender, ExecutedRoutedEventArgs e)
        {
            Edit(() => InsertRowAt(caretRow));
        }

        public void ExecuteInsertRowBelow(object sender, ExecutedRoutedEventArgs e)
        {
            Edit(() => InsertRowAt(caretRow + 1));
        }

        public void ExecuteAlignLeft(object sender, ExecutedRoutedEventArgs e)
        {
            Edit(() => SetAlignment(caretColumn, Alignment.Left));
        }

        public void ExecuteAlignCenter(object sender, ExecutedRoutedEventArgs e)
        {
            Edit(() => SetAlignment(caretColumn, Alignment.Center));
        }

        public void ExecuteAlignRight(object sender, ExecutedRoutedEventArgs e)
        {
            Edit(() => SetAlignment(caretColumn, Alignment.Right));
        }

        public void ExecuteDeleteColumn(object sender, ExecutedRoutedEventArgs e)
        {
            Edit(() => RemoveColumn(caretColumn));
        }

        public void ExecuteDeleteRow(object sender, ExecutedRoutedEventArgs e)
        {
            Edit(() => RemoveRow(caretRow));
        }

        public void ExecuteReformat(object sender, ExecutedRoutedEventArgs e)
        {
            // No change: the table is only rewritten aligned, with the caret kept in its cell.
            Edit(() => { });
        }
    }
}
