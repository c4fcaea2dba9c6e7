/*
 * Makes spans of editor text clickable: each of the three elements shows a hand cursor and reacts
 * to a left-button press that no earlier handler has handled. The folding header looks up a
 * folding section through its FoldingManager and flips it between folded and expanded. The marker
 * and task elements edit the document itself, swapping the character under the element between "x"
 * and a space. Rendering is left to VisualLineText, since every CreateTextRun override passes
 * straight to the base.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using ICSharpCode.AvalonEdit.Folding;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class VisualLineFoldingHeader : VisualLineText
    {
        /// <summary>
        /// When this is null, clicks on the header do nothing, because OnMouseDown checks it before
        /// looking for a folding.
        /// </summary>
        public FoldingManager foldingManager { get; set; }

        public VisualLineFoldingHeader(VisualLine parentVisualLine, int length) : base(parentVisualLine, length)
        {
            
        }

        /// <summary>
        /// Passes through unchanged, so the header is drawn like plain text.
        /// </summary>
        public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            return base.CreateTextRun(startVisualColumn, context);
        }

        protected internal override void OnQueryCursor(QueryCursorEventArgs e)
        {
            // Marks the query handled, so the hand cursor set on the next line is the one used
            // over this element.
            e.Handled = true;
            e.Cursor = Cursors.Hand;
        }

        protected internal override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && !e.Handled && this.foldingManager != null)
            {
                // Converts the element's position into a document offset: a line starting at
                // offset 100 with the element 4 characters in gives 104.
                int offset = this.ParentVisualLine.StartOffset + RelativeTextOffset;
                FoldingSection foldingSection = this.foldingManager.GetNextFolding(offset);
                // Only a folding that starts on the header's own line is its section.
                if (foldingSection != null && foldingSection.StartOffset <= this.ParentVisualLine.Document.GetLineByOffset(offset).EndOffset)
                {
                    // Flipping IsFolded collapses an expanded section or expands a folded one, so
                    // repeated clicks alternate.
                    foldingSection.IsFolded = !foldingSection.IsFolded;
                    // Only a click that actually toggled a section is marked handled; otherwise it
                    // keeps going to other handlers.
                    e.Handled = true;
                }
            }
        }
    }

    public class VisualLineFoldingMarker : VisualLineText
    {
        public VisualLineFoldingMarker(VisualLine parentVisualLine, int length) : base(parentVisualLine, length)
        {

        }

        public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            return base.CreateTextRun(startVisualColumn, context);
        }

        protected internal override void OnQueryCursor(QueryCursorEventArgs e)
        {
            e.Handled = true;
            e.Cursor = Cursors.Hand;
        }

        protected internal override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && !e.Handled)
            {
                // Reads the single character at the element's first document offset, which decides
                // the new state.
                string value = this.ParentVisualLine.Document.GetText(this.ParentVisualLine.StartOffset + this.RelativeTextOffset, 1);
                // Only "x" or "X" counts as checked and becomes a space; any other character,
                // space included, is replaced by "x".
                if (value == "x" || value == "X")
                {
                    this.ParentVisualLine.Document.Replace(this.ParentVisualLine.StartOffset + this.RelativeTextOffset, 1, " ");
                }
                else
                {
                    this.ParentVisualLine.Document.Replace(this.ParentVisualLine.StartOffset + this.RelativeTextOffset, 1, "x");
                }
                // Marks the click handled after the one-character edit, so handlers that check
                // Handled leave it alone.
                e.Handled = true;
            }
        }
    }

    public class VisualLineTask : VisualLineText
    {
        public VisualLineTask(VisualLine parentVisualLine, int length) : base(parentVisualLine, length)
        {

        }

        public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            return base.CreateTextRun(startVisualColumn, context);
        }

        protected internal override void OnQueryCursor(QueryCursorEventArgs e)
        {
            e.Handled = true;
            e.Cursor = Cursors.Hand;
        }

        protected internal override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Toggles the character exactly as VisualLineFoldingMarker does, "x" or "X" to a space
            // and anything else to "x".
            if (e.ChangedButton == MouseButton.Left && !e.Handled)
            {
                string value = this.ParentVisualLine.Document.GetText(this.ParentVisualLine.StartOffset + this.RelativeTextOffset, 1);
                if (value == "x" || value == "X")
                {
                    this.ParentVisualLine.Document.Replace(this.ParentVisualLine.StartOffset + this.RelativeTextOffset, 1, " ");
                }
                else
                {
                    this.ParentVisualLine.Document.Replace(this.ParentVisualLine.StartOffset + this.RelativeTextOffset, 1, "x");
                }
                e.Handled = true;
            }
        }
    }

}
