// Stand-in for AvalonEdit's document model, written for this build from the calls in src/ (not the
// library's code). It keeps and edits the real text: lines, change events, undo/redo.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The text of an editor, split into lines, with change events and an undo stack.
    /// </summary>
    public class TextDocument : INotifyPropertyChanged
    {
        string text;
        readonly List<DocumentLine> lines = new List<DocumentLine>();
        readonly UndoStack undoStack;
        int updateNesting;
        bool textChangedInUpdate;

        public TextDocument() : this(string.Empty)
        {
        }

        public TextDocument(string initialText)
        {
            text = initialText ?? string.Empty;
            undoStack = new UndoStack(this);
            UpdateLines(null);
        }

        /// <summary>Raised before each change, with the text not yet changed.</summary>
        public event EventHandler<DocumentChangeEventArgs> Changing;
        /// <summary>Raised after each change.</summary>
        public event EventHandler<DocumentChangeEventArgs> Changed;
        /// <summary>Raised once the outermost update that changed the text has finished.</summary>
        public event EventHandler TextChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get { return text; }
            set { Replace(0, text.Length, value ?? string.Empty); }
        }

        public int TextLength
        {
            get { return text.Length; }
        }

        public IList<DocumentLine> Lines
        {
            get { return lines.AsReadOnly(); }
        }

        public UndoStack UndoStack
        {
            get { return undoStack; }
        }

        public char GetCharAt(int offset)
        {
            if (offset < 0 || offset >= text.Length)
                throw new ArgumentOutOfRangeException("offset", offset, "0 <= offset < " + text.Length);
            return text[offset];
        }

        public string GetText(int offset, int length)
        {
            CheckRange(offset, length);
            return text.Substring(offset, length);
        }

        public string GetText(ISegment segment)
        {
            return GetText(segment.Offset, segment.Length);
        }

        public void Insert(int offset, string text)
        {
            Replace(offset, 0, text);
        }

        public void Remove(int offset, int length)
        {
            Replace(offset, length, string.Empty);
        }

        public void Replace(ISegment segment, string text)
        {
            Replace(segment.Offset, segment.Length, text);
        }

        public void Replace(int offset, int length, string text)
        {
            CheckRange(offset, length);
            text = text ?? string.Empty;
            if (length == 0 && text.Length == 0)
                return;
            var args = new DocumentChangeEventArgs(offset, GetText(offset, length), text);
            BeginUpdate();
            try {
                if (Changing != null)
                    Changing(this, args);
                this.text = string.Concat(this.text.Substring(0, offset), text, this.text.Substring(offset + length));
                UpdateLines(args);
                undoStack.Push(args);
                textChangedInUpdate = true;
                if (Changed != null)
                    Changed(this, args);
            }
            finally {
                EndUpdate();
            }
        }

        /// <summary>
        /// Groups the changes up to the matching EndUpdate into one undo step; TextChanged is
        /// raised once, at the end.
        /// </summary>
        public void BeginUpdate()
        {
            if (updateNesting++ == 0)
                undoStack.StartGroup();
        }

        public void EndUpdate()
        {
            if (updateNesting == 0)
                throw new InvalidOperationException("EndUpdate without BeginUpdate");
            if (--updateNesting == 0) {
                undoStack.EndGroup();
                if (textChangedInUpdate) {
                    textChangedInUpdate = false;
                    if (TextChanged != null)
                        TextChanged(this, EventArgs.Empty);
                    OnPropertyChanged("Text");
                    OnPropertyChanged("TextLength");
                }
            }
        }

        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>Line numbers start at 1.</summary>
        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > lines.Count)
                throw new ArgumentOutOfRangeException("number", number, "1 <= number <= " + lines.Count);
            return lines[number - 1];
        }

        /// <summary>The line holding offset; the end of the text belongs to the last line.</summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > text.Length)
                throw new ArgumentOutOfRangeException("offset", offset, "0 <= offset <= " + text.Length);
            return lines[IndexOfLine(offset)];
        }

        /// <summary>Line and column start at 1; a column past the line end gives the line end.</summary>
        public int GetOffset(int line, int column)
        {
            DocumentLine docLine = GetLineByNumber(line);
            if (column <= 0)
                return docLine.Offset;
            if (column > docLine.Length)
                return docLine.EndOffset;
            return docLine.Offset + column - 1;
        }

        public TextLocation GetLocation(int offset)
        {
            DocumentLine line = GetLineByOffset(offset);
            return new TextLocation(line.LineNumber, offset - line.Offset + 1);
        }

        void CheckRange(int offset, int length)
        {
            if (offset < 0 || offset > text.Length)
                throw new ArgumentOutOfRangeException("offset", offset, "0 <= offset <= " + text.Length);
            if (length < 0 || offset + length > text.Length)
                throw new ArgumentOutOfRangeException("length", length, "0 <= length, offset+length <= " + text.Length);
        }

        /// <summary>
        /// Splits the changed part of the text into lines again; the lines after it only move.
        /// Lines that start at the same offset before the change, and lines after the changed
        /// text, keep their DocumentLine objects; the others are marked deleted.
        /// </summary>
        void UpdateLines(DocumentChangeEventArgs change)
        {
            if (change == null) {
                foreach (int[] span in Scan(0, text.Length, true))
                    lines.Add(new DocumentLine(this) { Offset = span[0], Length = span[1], DelimiterLength = span[2], LineNumber = lines.Count + 1 });
                return;
            }
            int delta = change.InsertionLength - change.RemovalLength;
            int removalEnd = change.Offset + change.RemovalLength;
            // One line more on each side, since a delimiter next to the change may join or split.
            int first = Math.Max(0, IndexOfLine(change.Offset) - 1);
            int last = Math.Min(lines.Count - 1, IndexOfLine(removalEnd) + 1);
            int regionEnd = lines[last].Offset + lines[last].TotalLength + delta;
            List<int[]> spans = Scan(lines[first].Offset, regionEnd, last == lines.Count - 1);

            var old = lines.GetRange(first, last - first + 1);
            var result = new DocumentLine[spans.Count];
            var reused = new bool[old.Count];
            int prefix = 0;
            while (prefix < spans.Count && prefix < old.Count && old[prefix].Offset == spans[prefix][0] && spans[prefix][0] <= change.Offset) {
                result[prefix] = old[prefix];
                reused[prefix] = true;
                prefix++;
            }
            for (int n = spans.Count - 1, m = old.Count - 1; n >= prefix && m >= prefix; n--, m--) {
                DocumentLine line = old[m];
                if (line.Offset < removalEnd || line.Offset + delta != spans[n][0] || line.TotalLength != spans[n][1] + spans[n][2])
                    break;
                result[n] = line;
                reused[m] = true;
            }
            for (int i = 0; i < old.Count; i++) {
                if (!reused[i])
                    old[i].IsDeleted = true;
            }
            for (int i = 0; i < spans.Count; i++) {
                DocumentLine line = result[i] ?? (result[i] = new DocumentLine(this));
                line.Offset = spans[i][0];
                line.Length = spans[i][1];
                line.DelimiterLength = spans[i][2];
            }
            lines.RemoveRange(first, old.Count);
            lines.InsertRange(first, result);
            for (int i = first; i < lines.Count; i++) {
                if (i >= first + result.Length)
                    lines[i].Offset += delta;
                lines[i].LineNumber = i + 1;
            }
        }

        /// <summary>
        /// The lines (offset, length, delimiter length) of text[start..end), where start begins a
        /// line and end ends one: after its delimiter, or at the end of the text when
        /// withLastLine (the last line has no delimiter).
        /// </summary>
        List<int[]> Scan(int start, int end, bool withLastLine)
        {
            var spans = new List<int[]>();
            int lineStart = start;
            for (int i = start; i < end; i++) {
                char c = text[i];
                if (c == '\n' || c == '\r') {
                    int delimiter = (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ? 2 : 1;
                    spans.Add(new[] { lineStart, i - lineStart, delimiter });
                    i += delimiter - 1;
                    lineStart = i + 1;
                }
            }
            if (withLastLine)
                spans.Add(new[] { lineStart, text.Length - lineStart, 0 });
            return spans;
        }

        /// <summary>Index in lines of the line holding offset.</summary>
        int IndexOfLine(int offset)
        {
            int lo = 0, hi = lines.Count - 1;
            while (lo < hi) {
                int mid = (lo + hi + 1) / 2;
                if (lines[mid].Offset <= offset)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return lo;
        }

        internal DocumentLine LineAt(int index)
        {
            return index >= 0 && index < lines.Count ? lines[index] : null;
        }
    }

    /// <summary>
    /// Describes one change: at Offset, RemovedText was replaced by InsertedText.
    /// </summary>
    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            Offset = offset;
            RemovedText = removedText ?? string.Empty;
            InsertedText = insertedText ?? string.Empty;
        }

        public int Offset { get; private set; }
        public string RemovedText { get; private set; }
        public string InsertedText { get; private set; }

        public int RemovalLength
        {
            get { return RemovedText.Length; }
        }

        public int InsertionLength
        {
            get { return InsertedText.Length; }
        }

        /// <summary>
        /// Where an offset taken before the change lies after it. An offset inside the removed text
        /// moves to the change offset; text inserted right at the offset goes after it only with
        /// AfterInsertion.
        /// </summary>
        public int GetNewOffset(int offset, AnchorMovementType movementType)
        {
            int removalEnd = Offset + RemovalLength;
            if (offset < Offset)
                return offset;
            if (offset > removalEnd)
                return offset + InsertionLength - RemovalLength;
            if (offset == removalEnd && RemovalLength > 0)
                return Offset + InsertionLength;
            return movementType == AnchorMovementType.AfterInsertion ? Offset + InsertionLength : Offset;
        }
    }

    /// <summary>Where a position goes when text is inserted right at it.</summary>
    public enum AnchorMovementType
    {
        BeforeInsertion,
        AfterInsertion
    }
}
