// Stand-in for AvalonEdit's TextEditor control, written for this build from the calls in src/ (not
// the library's code). Its template is a ScrollViewer around the TextArea.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>A part of the editor that shows a document with options.</summary>
    public interface ITextEditorComponent
    {
        event EventHandler DocumentChanged;

        event PropertyChangedEventHandler OptionChanged;
    }

    /// <summary>Commands of the editor.</summary>
    public static class AvalonEditCommands
    {
        /// <summary>
        /// No key gesture is attached here; AvalonEdit gives this command Ctrl+I.
        /// </summary>
        public static readonly RoutedCommand IndentSelection = new RoutedCommand("IndentSelection", typeof(TextEditor));
    }

    /// <summary>A position in the view: line and column, both starting at 1.</summary>
    public struct TextViewPosition
    {
        /// <summary>
        /// Only line and column are kept here; AvalonEdit's TextViewPosition also carries a visual
        /// column and an end-of-line flag.
        /// </summary>
        public TextViewPosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; set; }
        public int Column { get; set; }
    }

    /// <summary>The text editor control: a TextArea in a ScrollViewer.</summary>
    public class TextEditor : Control, ITextEditorComponent
    {
        static TextEditor()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ScrollViewer");
            scrollViewer.SetValue(FocusableProperty, false);
            scrollViewer.SetValue(ScrollViewer.CanContentScrollProperty, true);
            // The horizontal scroll bar stays disabled here whatever WordWrap is; AvalonEdit's
            // template disables it only while WordWrap is on.
            scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.SetValue(PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            scrollViewer.SetBinding(ContentControl.ContentProperty, new Binding("TextArea") { RelativeSource = RelativeSource.TemplatedParent });
            border.AppendChild(scrollViewer);
            TemplateProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(new ControlTemplate(typeof(TextEditor)) { VisualTree = border }));
            FocusableProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(true));
        }

        public static readonly DependencyProperty IsModifiedProperty =
            DependencyProperty.Register("IsModified", typeof(bool), typeof(TextEditor),
                new FrameworkPropertyMetadata(false, (d, e) => ((TextEditor)d).OnIsModifiedChanged((bool)e.NewValue)));

        readonly TextArea textArea;
        IHighlightingDefinition syntaxHighlighting;
        HighlightingColorizer colorizer;
        ScrollViewer scrollViewer;
        bool isReadOnly;

        public TextEditor()
        {
            textArea = new TextArea();
            textArea.Document = new TextDocument();
            ObserveDocument();
            textArea.DocumentChanged += (s, e) => OnDocumentChanged();
            textArea.OptionChanged += (s, e) => { if (OptionChanged != null) OptionChanged(this, e); };
        }

        public event EventHandler DocumentChanged;
        public event PropertyChangedEventHandler OptionChanged;
        /// <summary>Raised after each update that changed the text.</summary>
        public event EventHandler TextChanged;

        TextDocument observedDocument;

        void OnDocumentChanged()
        {
            ObserveDocument();
            if (DocumentChanged != null)
                DocumentChanged(this, EventArgs.Empty);
            OnTextChanged(EventArgs.Empty);
        }

        void ObserveDocument()
        {
            if (observedDocument != null) {
                observedDocument.TextChanged -= OnDocumentTextChanged;
                observedDocument.UndoStack.PropertyChanged -= OnUndoStackChanged;
            }
            observedDocument = textArea.Document;
            if (observedDocument != null) {
                // These are plain strong subscriptions in this stub; AvalonEdit listens to the
                // document and its undo stack through weak event managers.
                observedDocument.TextChanged += OnDocumentTextChanged;
                observedDocument.UndoStack.PropertyChanged += OnUndoStackChanged;
                IsModified = !observedDocument.UndoStack.IsOriginalFile;
            }
        }

        void OnDocumentTextChanged(object sender, EventArgs e)
        {
            OnTextChanged(e);
        }

        void OnUndoStackChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOriginalFile")
                IsModified = !observedDocument.UndoStack.IsOriginalFile;
        }

        void OnIsModifiedChanged(bool isModified)
        {
            TextDocument document = Document;
            if (document == null || isModified == !document.UndoStack.IsOriginalFile)
                return;
            if (isModified)
                document.UndoStack.DiscardOriginalFileMarker();
            else
                document.UndoStack.MarkAsOriginalFile();
        }

        protected virtual void OnTextChanged(EventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
        }

        public TextArea TextArea
        {
            get { return textArea; }
        }

        /// <summary>
        /// Document, Options, SyntaxHighlighting, IsReadOnly and WordWrap are plain properties in
        /// this stub, while AvalonEdit backs them with dependency properties, so XAML bindings and
        /// styles cannot set them here.
        /// </summary>
        public TextDocument Document
        {
            get { return textArea.Document; }
            set { textArea.Document = value; }
        }

        public TextEditorOptions Options
        {
            get { return textArea.Options; }
            set { textArea.Options = value; }
        }

        /// <summary>
        /// The whole text. Setting it puts the caret at the start and clears the undo stack, so the
        /// new text counts as unmodified.
        /// </summary>
        public string Text
        {
            get { return Document != null ? Document.Text : string.Empty; }
            set {
                TextDocument document = Document;
                // A null value is passed on unchanged here; AvalonEdit stores an empty string
                // instead.
                document.Text = value;
                CaretOffset = 0;
                document.UndoStack.ClearAll();
            }
        }

        /// <summary>Setting it shows the definition's colourizer in the text view.</summary>
        public IHighlightingDefinition SyntaxHighlighting
        {
            get { return syntaxHighlighting; }
            set {
                if (colorizer != null)
                    textArea.TextView.LineTransformers.Remove(colorizer);
                syntaxHighlighting = value;
                colorizer = value != null ? new HighlightingColorizer(value) : null;
                if (colorizer != null)
                    textArea.TextView.LineTransformers.Insert(0, colorizer);
            }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set {
                isReadOnly = value;
                textArea.ReadOnlySectionProvider = value ? (IReadOnlySectionProvider)ReadOnlyDocument.Instance : NoReadOnlySections.Instance;
            }
        }

        /// <summary>True when the text differs from the one last marked as saved.</summary>
        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set { SetValue(IsModifiedProperty, value); }
        }

        /// <summary>Long lines wrap at the width of the view.</summary>
        public bool WordWrap
        {
            get { return textArea.TextView.WordWrap; }
            set { textArea.TextView.WordWrap = value; }
        }

        public int CaretOffset
        {
            get { return textArea.Caret.Offset; }
            set { textArea.Caret.Offset = value; }
        }

        /// <summary>Start of the selection, or the caret offset when nothing is selected.</summary>
        public int SelectionStart
        {
            get { return textArea.Selection.IsEmpty ? textArea.Caret.Offset : textArea.Selection.SurroundingSegment.Offset; }
            set { Select(value, SelectionLength); }
        }

        public int SelectionLength
        {
            get { return textArea.Selection.Length; }
            set { Select(SelectionStart, value); }
        }

        /// <summary>The selected text; setting it replaces the selection and selects the new text.</summary>
        public string SelectedText
        {
            get { return textArea.Selection.GetText(); }
            set {
                int start = SelectionStart;
                // A null value counts as empty here; AvalonEdit throws ArgumentNullException.
                Document.Replace(start, SelectionLength, value ?? string.Empty);
                Select(start, (value ?? string.Empty).Length);
            }
        }

        /// <summary>Selects length characters from start; the caret goes to the end of them.</summary>
        public void Select(int start, int length)
        {
            int documentLength = Document.TextLength;
            if (start < 0 || start > documentLength)
                throw new ArgumentOutOfRangeException("start", start, "0 <= start <= " + documentLength);
            if (length < 0 || start + length > documentLength)
                throw new ArgumentOutOfRangeException("length", length, "0 <= length <= " + (documentLength - start));
            textArea.Selection = Selection.Create(textArea, start, start + length);
            textArea.Caret.Offset = start + length;
        }

        public void SelectAll()
        {
            Select(0, Document.TextLength);
        }

        public bool CanUndo
        {
            get { return Document.UndoStack.CanUndo; }
        }

        public bool CanRedo
        {
            get { return Document.UndoStack.CanRedo; }
        }

        /// <summary>
        /// Undo works on the undo stack directly in this stub; AvalonEdit runs
        /// ApplicationCommands.Undo through the text area, and Redo likewise.
        /// </summary>
        public bool Undo()
        {
            if (!CanUndo)
                return false;
            Document.UndoStack.Undo();
            return true;
        }

        public bool Redo()
        {
            if (!CanRedo)
                return false;
            Document.UndoStack.Redo();
            return true;
        }

        /// <summary>Pastes through the text area's Paste command (DataObject.Pasting handlers run).</summary>
        public void Paste()
        {
            ApplicationCommands.Paste.Execute(null, textArea);
        }

        /// <summary>The focus given to the editor goes on to its text area.</summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this) {
                Keyboard.Focus(textArea);
                e.Handled = true;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            scrollViewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
        }

        public double VerticalOffset
        {
            get { return scrollViewer != null ? scrollViewer.VerticalOffset : 0; }
        }

        public void ScrollToVerticalOffset(double offset)
        {
            if (scrollViewer != null)
                scrollViewer.ScrollToVerticalOffset(offset);
        }

        public void ScrollToHome()
        {
            if (scrollViewer != null)
                scrollViewer.ScrollToHome();
        }

        /// <summary>Scrolls so that the line is in the middle of the viewport.</summary>
        public void ScrollTo(int line, int column)
        {
            // The column is ignored here and the line is scrolled to every time; AvalonEdit also
            // scrolls horizontally to the column and leaves the view in place when the move would
            // be small.
            ScrollTo(line, column, textArea.TextView.ScrollViewportHeight / 2);
        }

        /// <summary>Scrolls so that the line is referencedVerticalViewPortOffset below the viewport's top.</summary>
        public void ScrollTo(int line, int column, double referencedVerticalViewPortOffset)
        {
            TextView textView = textArea.TextView;
            VisualLine visualLine = textView.GetOrConstructVisualLine(Document.GetLineByNumber(line));
            if (visualLine != null)
                textView.ScrollToVerticalOffset(visualLine.VisualTop - referencedVerticalViewPortOffset);
        }

        /// <summary>The line and column under a point of the editor, or null without a document.</summary>
        public TextViewPosition? GetPositionFromPoint(Point point)
        {
            if (Document == null)
                return null;
            // AvalonEdit adds the text view's ScrollOffset to the translated point before looking
            // up the position; this stub does not.
            return textArea.TextView.GetPosition(TranslatePoint(point, textArea.TextView));
        }
    }

    /// <summary>The editor's options; each change raises PropertyChanged with the option's name.</summary>
    public class TextEditorOptions : INotifyPropertyChanged
    {
        bool enableHyperlinks = true;
        bool enableEmailHyperlinks = true;
        bool showColumnRuler;
        bool allowScrollBelowDocument;
        bool showEndOfLine;
        bool showSpaces;
        bool showTabs;
        bool convertTabsToSpaces;
        int indentationSize = 4;
        double topOffset;
        bool typeWriterMode;
        bool indentHeaders;
        double headerIndent;
        double spaceWidth;

        public event PropertyChangedEventHandler PropertyChanged;

        void Set<T>(ref T field, T value, string name)
        {
            if (Equals(field, value))
                return;
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public bool EnableHyperlinks { get { return enableHyperlinks; } set { Set(ref enableHyperlinks, value, "EnableHyperlinks"); } }
        public bool EnableEmailHyperlinks { get { return enableEmailHyperlinks; } set { Set(ref enableEmailHyperlinks, value, "EnableEmailHyperlinks"); } }
        public bool ShowColumnRuler { get { return showColumnRuler; } set { Set(ref showColumnRuler, value, "ShowColumnRuler"); } }
        public bool AllowScrollBelowDocument { get { return allowScrollBelowDocument; } set { Set(ref allowScrollBelowDocument, value, "AllowScrollBelowDocument"); } }
        public bool ShowEndOfLine { get { return showEndOfLine; } set { Set(ref showEndOfLine, value, "ShowEndOfLine"); } }
        public bool ShowSpaces { get { return showSpaces; } set { Set(ref showSpaces, value, "ShowSpaces"); } }
        public bool ShowTabs { get { return showTabs; } set { Set(ref showTabs, value, "ShowTabs"); } }
        public bool ConvertTabsToSpaces { get { return convertTabsToSpaces; } set { Set(ref convertTabsToSpaces, value, "ConvertTabsToSpaces"); } }
        /// <summary>
        /// Any value is accepted here; AvalonEdit throws ArgumentOutOfRangeException below 1 or
        /// above 1000, and both this setter and ConvertTabsToSpaces also raise PropertyChanged for
        /// IndentationString there.
        /// </summary>
        public int IndentationSize { get { return indentationSize; } set { Set(ref indentationSize, value, "IndentationSize"); } }

        /// <summary>A tab, or IndentationSize spaces when ConvertTabsToSpaces.</summary>
        public string IndentationString
        {
            get { return convertTabsToSpaces ? new string(' ', indentationSize) : "\t"; }
        }

        /// <summary>Space above the first line of the document.</summary>
        public double TopOffset { get { return topOffset; } set { Set(ref topOffset, value, "TopOffset"); } }
        /// <summary>Keep the caret's line in the middle of the view.</summary>
        public bool TypeWriterMode { get { return typeWriterMode; } set { Set(ref typeWriterMode, value, "TypeWriterMode"); } }
        /// <summary>Hang the '#' marks of headers left of the text column.</summary>
        public bool IndentHeaders { get { return indentHeaders; } set { Set(ref indentHeaders, value, "IndentHeaders"); } }
        /// <summary>Width of one '#' of a header.</summary>
        public double HeaderIndent { get { return headerIndent; } set { Set(ref headerIndent, value, "HeaderIndent"); } }
        /// <summary>Width of one space.</summary>
        public double SpaceWidth { get { return spaceWidth; } set { Set(ref spaceWidth, value, "SpaceWidth"); } }
    }
}
