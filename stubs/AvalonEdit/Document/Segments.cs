// Stand-in for AvalonEdit's segments (ISegment, SimpleSegment, TextSegment, TextSegmentCollection)
// and TextLocation, written for this build from the calls in src/ (not the library's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A range of text.</summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    /// <summary>A fixed range of text.</summary>
    public struct SimpleSegment : ISegment
    {
        public SimpleSegment(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; private set; }
        public int Length { get; private set; }

        public int EndOffset
        {
            get { return Offset + Length; }
        }
    }

    /// <summary>
    /// A range of text. Inside a TextSegmentCollection it follows the document's edits.
    /// </summary>
    public class TextSegment : ISegment
    {
        /// <summary>Setting the start moves the segment and keeps its length.</summary>
        public int StartOffset { get; set; }

        public int Length { get; set; }

        /// <summary>Setting the end changes the length.</summary>
        public int EndOffset
        {
            get { return StartOffset + Length; }
            set { Length = value - StartOffset; }
        }

        int ISegment.Offset
        {
            get { return StartOffset; }
        }

        public override string ToString()
        {
            return string.Format("[{0} StartOffset={1} Length={2}]", GetType().Name, StartOffset, Length);
        }
    }

    /// <summary>
    /// Segments kept in start order. Given a document, they follow its edits: text inserted at a
    /// segment's start or end stays outside it, and a segment whose text is removed shrinks to
    /// empty.
    /// </summary>
    public sealed class TextSegmentCollection<T> : IEnumerable<T> where T : TextSegment
    {
        readonly List<T> segments = new List<T>();

        public TextSegmentCollection(TextDocument textDocument)
        {
            textDocument.Changed += (sender, e) => UpdateOffsets(e);
        }

        public void UpdateOffsets(DocumentChangeEventArgs change)
        {
            foreach (T segment in segments) {
                int start = change.GetNewOffset(segment.StartOffset, AnchorMovementType.AfterInsertion);
                int end = change.GetNewOffset(segment.EndOffset, AnchorMovementType.BeforeInsertion);
                segment.StartOffset = start;
                segment.Length = Math.Max(0, end - start);
            }
            Sort();
        }

        void Sort()
        {
            var sorted = segments.OrderBy(s => s.StartOffset).ToList();
            segments.Clear();
            segments.AddRange(sorted);
        }

        public void Add(T item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            int index = segments.FindLastIndex(s => s.StartOffset <= item.StartOffset);
            segments.Insert(index + 1, item);
        }

        public bool Remove(T item)
        {
            return segments.Remove(item);
        }

        /// <summary>Segments with StartOffset &lt;= offset &lt;= EndOffset.</summary>
        public ReadOnlyCollection<T> FindSegmentsContaining(int offset)
        {
            return segments.Where(s => s.StartOffset <= offset && offset <= s.EndOffset).ToList().AsReadOnly();
        }

        /// <summary>The first segment with StartOffset &gt;= startOffset, or null.</summary>
        public T FindFirstSegmentWithStartAfter(int startOffset)
        {
            return segments.FirstOrDefault(s => s.StartOffset >= startOffset);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return segments.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A position given by line and column, both starting at 1.</summary>
    public struct TextLocation
    {
        public TextLocation(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }
        public int Column { get; private set; }

        public override string ToString()
        {
            return string.Format("(Line {0}, Col {1})", Line, Column);
        }
    }
}
