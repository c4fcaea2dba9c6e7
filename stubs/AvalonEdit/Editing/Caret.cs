// Stand-in for AvalonEdit's Caret, written for this build from the calls in src/ (not the
// library's code).
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// The caret of a TextArea. It follows the document's edits: text inserted at the caret
    /// goes before it.
    /// </summary>
    public sealed class Caret
    {
        readonly TextArea textArea;
        int offset;

        internal Caret(TextArea textArea)
        {
            this.textArea = textArea;
            CaretWidth = 1;
        }

        public event EventHandler PositionChanged;

        public Brush CaretBrush { get; set; }

        public double CaretWidth { get; set; }

        /// <summary>The caret offset; a value outside the document is moved to its nearest end.</summary>
        public int Offset
        {
            get { return offset; }
            set {
                TextDocument document = textArea.Document;
                int length = document != null ? document.TextLength : 0;
                int newOffset = Math.Max(0, Math.Min(length, value));
                if (newOffset != offset) {
                    offset = newOffset;
                    RaisePositionChanged();
                }
            }
        }

        public int Column
        {
            get { return Location.Column; }
        }

        public TextLocation Location
        {
            get { return textArea.Document != null ? textArea.Document.GetLocation(offset) : new TextLocation(1, 1); }
        }

        internal void Reset()
        {
            offset = 0;
            RaisePositionChanged();
        }

        internal void OnDocumentChanged(DocumentChangeEventArgs e)
        {
            int newOffset = e.GetNewOffset(offset, AnchorMovementType.AfterInsertion);
            if (newOffset != offset) {
                offset = newOffset;
                RaisePositionChanged();
            }
        }

        /// <summary>
        /// Raises PositionChanged; then, in typewriter mode and while the mouse is not selecting,
        /// centres the caret's line once the view is laid out again (after the handlers, which update
        /// what the line transformers read, and with the document's new height).
        /// </summary>
        void RaisePositionChanged()
        {
            textArea.TextView.InvalidateLayer(KnownLayer.Caret);
            if (PositionChanged != null)
                PositionChanged(this, EventArgs.Empty);
            if (textArea.Options.TypeWriterMode && !textArea.IsMouseCaptured)
                textArea.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(CenterCaret));
        }

        /// <summary>The caret's rectangle in document coordinates of the TextView.</summary>
        public Rect CalculateCaretRectangle()
        {
            Rect rect = textArea.TextView.GetCharacterRect(offset);
            return new Rect(rect.X, rect.Y, CaretWidth, rect.Height);
        }

        /// <summary>Scrolls so that the caret is visible.</summary>
        public void BringCaretToView()
        {
            EnsureVisible(0);
        }

        /// <summary>Scrolls so that the caret is at least margin away from the viewport's edges.</summary>
        public void EnsureVisible(double margin)
        {
            TextView view = textArea.TextView;
            Rect rect = CalculateCaretRectangle();
            double top = view.ScrollOffset.Y;
            double height = view.ScrollViewportHeight;
            if (rect.Top - margin < top)
                view.ScrollToVerticalOffset(rect.Top - margin);
            else if (rect.Bottom + margin > top + height)
                view.ScrollToVerticalOffset(rect.Bottom + margin - height);
        }

        /// <summary>Scrolls so that the caret's line is in the middle of the viewport.</summary>
        public void CenterCaret()
        {
            TextView view = textArea.TextView;
            Rect rect = CalculateCaretRectangle();
            view.ScrollToVerticalOffset(rect.Top + rect.Height / 2 - view.ScrollViewportHeight / 2);
        }
    }
}
