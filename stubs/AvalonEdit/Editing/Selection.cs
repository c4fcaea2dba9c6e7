// Stand-in for AvalonEdit's Selection, written for this build from the calls in src/ (not the
// library's code). Only simple (one range) selections exist.
using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>The selected range of a TextArea; may be empty.</summary>
    public class Selection
    {
        readonly TextArea textArea;
        readonly int startOffset;
        readonly int endOffset;

        internal Selection(TextArea textArea, int startOffset, int endOffset)
        {
            this.textArea = textArea;
            this.startOffset = Math.Min(startOffset, endOffset);
            this.endOffset = Math.Max(startOffset, endOffset);
        }

        /// <summary>The selection between two offsets, in either order.</summary>
        public static Selection Create(TextArea textArea, int startOffset, int endOffset)
        {
            return new Selection(textArea, startOffset, endOffset);
        }

        public bool IsEmpty
        {
            get { return startOffset == endOffset; }
        }

        public int Length
        {
            get { return endOffset - startOffset; }
        }

        /// <summary>The selected range, or null when nothing is selected.</summary>
        public ISegment SurroundingSegment
        {
            get { return IsEmpty ? (ISegment)null : new SimpleSegment(startOffset, Length); }
        }

        public IEnumerable<SelectionSegment> Segments
        {
            get {
                if (IsEmpty)
                    return new SelectionSegment[0];
                return new[] { new SelectionSegment(startOffset, endOffset) };
            }
        }

        public string GetText()
        {
            return IsEmpty || textArea.Document == null ? string.Empty : textArea.Document.GetText(startOffset, Length);
        }

        /// <summary>Replaces the selected text (or inserts at the caret); the caret goes after the new text.</summary>
        public void ReplaceSelectionWithText(string newText)
        {
            textArea.ReplaceSelectionWithText(newText ?? string.Empty);
        }

        internal Selection UpdateOnDocumentChange(DocumentChangeEventArgs e)
        {
            if (IsEmpty)
                return this;
            int start = e.GetNewOffset(startOffset, AnchorMovementType.AfterInsertion);
            int end = e.GetNewOffset(endOffset, AnchorMovementType.BeforeInsertion);
            if (start == startOffset && end == endOffset)
                return this;
            return new Selection(textArea, start, Math.Max(start, end));
        }
    }

    /// <summary>One selected range.</summary>
    public class SelectionSegment : ISegment
    {
        public SelectionSegment(int startOffset, int endOffset)
        {
            StartOffset = Math.Min(startOffset, endOffset);
            EndOffset = Math.Max(startOffset, endOffset);
        }

        public int StartOffset { get; private set; }
        public int EndOffset { get; private set; }

        public int Length
        {
            get { return EndOffset - StartOffset; }
        }

        int ISegment.Offset
        {
            get { return StartOffset; }
        }
    }
}
