// Stand-in for AvalonEdit's DocumentLine, written for this build from the calls in src/ (not the
// library's code).
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// One line of a TextDocument. Its offsets follow the edits made to the document.
    /// </summary>
    public sealed class DocumentLine : ISegment
    {
        readonly TextDocument document;

        internal DocumentLine(TextDocument document)
        {
            this.document = document;
        }

        public int Offset { get; internal set; }

        /// <summary>Length without the line delimiter.</summary>
        public int Length { get; internal set; }

        /// <summary>0 for the last line, 1 for "\n" or "\r", 2 for "\r\n".</summary>
        public int DelimiterLength { get; internal set; }

        public int LineNumber { get; internal set; }

        /// <summary>True once the line was removed from the document.</summary>
        public bool IsDeleted { get; internal set; }

        /// <summary>End of the line's text, before the delimiter.</summary>
        public int EndOffset
        {
            get { return Offset + Length; }
        }

        public int TotalLength
        {
            get { return Length + DelimiterLength; }
        }

        public DocumentLine NextLine
        {
            get { return IsDeleted ? null : document.LineAt(LineNumber); }
        }

        public DocumentLine PreviousLine
        {
            get { return IsDeleted ? null : document.LineAt(LineNumber - 2); }
        }

        public override string ToString()
        {
            return string.Format("[DocumentLine Number={0} Offset={1} Length={2}]", LineNumber, Offset, Length);
        }
    }
}
