// Stand-in for AvalonEdit's TextArea, written for this build from the calls in src/ (not the
// library's code). Input is plain: typed text, Enter, Tab, Backspace/Delete, the arrow keys and
// the clipboard/undo commands edit the document; the mouse places the caret, press-drag selects
// and Shift+click extends the selection.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// The editing surface: a document, a caret, a selection and a TextView that shows them.
    /// </summary>
    public class TextArea : Control, ITextEditorComponent, IScrollInfo
    {
        readonly TextView textView;
        readonly Caret caret;
        readonly TextAreaDefaultInputHandler defaultInputHandler;
        TextDocument document;
        TextEditorOptions options;
        Selection selection;
        int mouseAnchor;

        public TextArea()
        {
            textView = new TextView();
            textView.TextArea = this;
            AddVisualChild(textView);
            caret = new Caret(this);
            selection = new Selection(this, 0, 0);
            Options = new TextEditorOptions();
            ReadOnlySectionProvider = NoReadOnlySections.Instance;
            SelectionBrush = SystemColors.HighlightBrush;
            SelectionCornerRadius = 3;
            Focusable = true;
            FocusVisualStyle = null;
            Cursor = Cursors.IBeam;
            defaultInputHandler = new TextAreaDefaultInputHandler(this);
        }

        public event EventHandler DocumentChanged;
        public event PropertyChangedEventHandler OptionChanged;
        public event EventHandler SelectionChanged;
        /// <summary>Raised before typed text goes in; a handler may mark it handled.</summary>
        public event TextCompositionEventHandler TextEntering;

        public TextDocument Document
        {
            get { return document; }
            set {
                if (document == value)
                    return;
                if (document != null)
                    document.Changed -= OnDocumentChanged;
                document = value;
                if (document != null)
                    document.Changed += OnDocumentChanged;
                textView.Document = value;
                selection = new Selection(this, 0, 0);
                caret.Reset();
                if (DocumentChanged != null)
                    DocumentChanged(this, EventArgs.Empty);
            }
        }

        public TextEditorOptions Options
        {
            get { return options; }
            set {
                if (options == value)
                    return;
                if (options != null)
                    options.PropertyChanged -= OnOptionChanged;
                options = value;
                if (options != null)
                    options.PropertyChanged += OnOptionChanged;
                textView.Options = value;
            }
        }

        void OnOptionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (OptionChanged != null)
                OptionChanged(this, e);
        }

        public TextView TextView
        {
            get { return textView; }
        }

        public Caret Caret
        {
            get { return caret; }
        }

        public Selection Selection
        {
            get { return selection; }
            set {
                if (value == null)
                    throw new ArgumentNullException("value");
                // Unlike AvalonEdit, which rejects a selection made for another text area and
                // raises SelectionChanged only when the new selection differs from the old one,
                // this stub takes any selection and raises the event on every set.
                selection = value;
                textView.InvalidateLayer(KnownLayer.Selection);
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
        }

        public TextAreaDefaultInputHandler DefaultInputHandler
        {
            get { return defaultInputHandler; }
        }

        public IReadOnlySectionProvider ReadOnlySectionProvider { get; set; }

        public Brush SelectionBrush { get; set; }
        public Brush SelectionForeground { get; set; }
        public Pen SelectionBorder { get; set; }
        public double SelectionCornerRadius { get; set; }

        /// <summary>
        /// Moves the caret to the document position under a point of the editor (the drop target),
        /// while something is dragged over it.
        /// </summary>
        public void UpdateCaretPositionWhileDragOver(Point dropPosition)
        {
            DependencyObject editor = this;
            while (!(editor is TextEditor))
                editor = VisualTreeHelper.GetParent(editor);
            TextViewPosition? position = textView.GetPosition(((TextEditor)editor).TranslatePoint(dropPosition, textView));
            if (position != null && document != null)
                caret.Offset = document.GetOffset(position.Value.Line, position.Value.Column);
        }

        void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            caret.OnDocumentChanged(e);
            Selection updated = selection.UpdateOnDocumentChange(e);
            if (updated != selection)
                Selection = updated;
        }

        /// <summary>Replaces the selection (or inserts at the caret) and puts the caret after it.</summary>
        internal void ReplaceSelectionWithText(string newText)
        {
            if (document == null)
                return;
            int start = selection.IsEmpty ? caret.Offset : selection.SurroundingSegment.Offset;
            int length = selection.Length;
            if (!ReadOnlySectionProvider.CanInsert(start))
                return;
            document.BeginUpdate();
            try {
                document.Replace(start, length, newText);
                Selection = new Selection(this, 0, 0);
                caret.Offset = start + newText.Length;
            }
            finally {
                document.EndUpdate();
            }
        }

        internal bool CanEdit
        {
            get { return document != null && ReadOnlySectionProvider.CanInsert(caret.Offset); }
        }

        IScrollInfo ScrollInfo
        {
            get { return textView; }
        }

        // The editor's ScrollViewer scrolls the text view through the text area.
        ScrollViewer IScrollInfo.ScrollOwner { get { return ScrollInfo.ScrollOwner; } set { ScrollInfo.ScrollOwner = value; } }
        bool IScrollInfo.CanVerticallyScroll { get { return ScrollInfo.CanVerticallyScroll; } set { ScrollInfo.CanVerticallyScroll = value; } }
        bool IScrollInfo.CanHorizontallyScroll { get { return ScrollInfo.CanHorizontallyScroll; } set { ScrollInfo.CanHorizontallyScroll = value; } }
        double IScrollInfo.ExtentWidth { get { return ScrollInfo.ExtentWidth; } }
        double IScrollInfo.ExtentHeight { get { return ScrollInfo.ExtentHeight; } }
        double IScrollInfo.ViewportWidth { get { return ScrollInfo.ViewportWidth; } }
        double IScrollInfo.ViewportHeight { get { return ScrollInfo.ViewportHeight; } }
        double IScrollInfo.HorizontalOffset { get { return ScrollInfo.HorizontalOffset; } }
        double IScrollInfo.VerticalOffset { get { return ScrollInfo.VerticalOffset; } }
        void IScrollInfo.LineUp() { ScrollInfo.LineUp(); }
        void IScrollInfo.LineDown() { ScrollInfo.LineDown(); }
        void IScrollInfo.PageUp() { ScrollInfo.PageUp(); }
        void IScrollInfo.PageDown() { ScrollInfo.PageDown(); }
        void IScrollInfo.MouseWheelUp() { ScrollInfo.MouseWheelUp(); }
        void IScrollInfo.MouseWheelDown() { ScrollInfo.MouseWheelDown(); }
        void IScrollInfo.LineLeft() { ScrollInfo.LineLeft(); }
        void IScrollInfo.LineRight() { ScrollInfo.LineRight(); }
        void IScrollInfo.PageLeft() { ScrollInfo.PageLeft(); }
        void IScrollInfo.PageRight() { ScrollInfo.PageRight(); }
        void IScrollInfo.MouseWheelLeft() { ScrollInfo.MouseWheelLeft(); }
        void IScrollInfo.MouseWheelRight() { ScrollInfo.MouseWheelRight(); }
        void IScrollInfo.SetHorizontalOffset(double offset) { ScrollInfo.SetHorizontalOffset(offset); }
        void IScrollInfo.SetVerticalOffset(double offset) { ScrollInfo.SetVerticalOffset(offset); }
        Rect IScrollInfo.MakeVisible(Visual visual, Rect rectangle) { return ScrollInfo.MakeVisible(visual, rectangle); }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");
            return textView;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            textView.Measure(constraint);
            return textView.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            textView.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>The end of the selection away from the caret (the caret when nothing is selected).</summary>
        int SelectionAnchor
        {
            get { return selection.IsEmpty ? caret.Offset : (selection.SurroundingSegment.Offset == caret.Offset ? selection.SurroundingSegment.EndOffset : selection.SurroundingSegment.Offset); }
        }

        /// <summary>The document offset under the mouse, or null without a document.</summary>
        int? GetOffset(MouseEventArgs e)
        {
            TextViewPosition? position = textView.GetPosition(e.GetPosition(textView));
            return position != null && document != null ? document.GetOffset(position.Value.Line, position.Value.Column) : (int?)null;
        }

        /// <summary>
        /// AvalonEdit selects a word on double-click and lets a selection be dragged to move its
        /// text; this stub treats every press alike, placing the caret and starting a
        /// drag-selection from it or, with Shift, from the selection's far end.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            int? offset = GetOffset(e);
            if (offset != null) {
                mouseAnchor = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? SelectionAnchor : offset.Value;
                CaptureMouse();
                Selection = Selection.Create(this, mouseAnchor, offset.Value);
                caret.Offset = offset.Value;
            }
            e.Handled = true;
        }

        /// <summary>While the left button is held, selects from where it was pressed to the mouse.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int? offset = IsMouseCaptured ? GetOffset(e) : null;
            if (offset != null) {
                Selection = Selection.Create(this, mouseAnchor, offset.Value);
                caret.Offset = offset.Value;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            if (Options.TypeWriterMode)
                caret.CenterCaret();
        }

        protected override void OnIsKeyboardFocusedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusedChanged(e);
            textView.InvalidateLayer(KnownLayer.Caret);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (e.Handled || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0]) || !CanEdit)
                return;
            if (TextEntering != null)
                TextEntering(this, e);
            if (e.Handled)
                return;
            // AvalonEdit raises TextEntered after the text is inserted; this stub has no such
            // event, so only TextEntering handlers see typed text.
            ReplaceSelectionWithText(e.Text);
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || document == null)
                return;
            DocumentLine line = document.GetLineByOffset(caret.Offset);
            int target;
            // AvalonEdit moves by words with Ctrl, pages with Page Up and Page Down and keeps the
            // caret's visual x on Up and Down; this stub ignores Ctrl, has no paging, keeps the
            // column number instead, and steps Left and Right by one offset, so the caret can stop
            // inside a two-character line delimiter.
            switch (e.Key) {
                case Key.Left:
                    target = Math.Max(0, caret.Offset - 1);
                    break;
                case Key.Right:
                    target = Math.Min(document.TextLength, caret.Offset + 1);
                    break;
                case Key.Up:
                    target = line.PreviousLine != null ? document.GetOffset(line.LineNumber - 1, caret.Column) : caret.Offset;
                    break;
                case Key.Down:
                    target = line.NextLine != null ? document.GetOffset(line.LineNumber + 1, caret.Column) : caret.Offset;
                    break;
                case Key.Home:
                    target = line.Offset;
                    break;
                case Key.End:
                    target = line.EndOffset;
                    break;
                default:
                    return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) {
                Selection = Selection.Create(this, SelectionAnchor, target);
            }
            else {
                Selection = new Selection(this, 0, 0);
            }
            caret.Offset = target;
            caret.BringCaretToView();
            e.Handled = true;
        }
    }

    /// <summary>Tells whether text may be inserted at an offset.</summary>
    public interface IReadOnlySectionProvider
    {
        /// <summary>
        /// AvalonEdit's interface also has GetDeletableSegments for deciding which parts of a range
        /// may be removed; this stub has only CanInsert, so Backspace, Delete and replacing a
        /// selection are judged by whether text may be inserted at one offset.
        /// </summary>
        bool CanInsert(int offset);
    }

    sealed class NoReadOnlySections : IReadOnlySectionProvider
    {
        public static readonly NoReadOnlySections Instance = new NoReadOnlySections();

        public bool CanInsert(int offset)
        {
            return true;
        }
    }

    sealed class ReadOnlyDocument : IReadOnlySectionProvider
    {
        public static readonly ReadOnlyDocument Instance = new ReadOnlyDocument();

        public bool CanInsert(int offset)
        {
            return false;
        }
    }
}
