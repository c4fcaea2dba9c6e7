// Stand-in for AvalonEdit's TextView, written for this build from the calls in src/ (not the
// library's code). Rendering is plain: one visual line per document line (folded sections join
// lines), the background renderers, the selection, the text in the editor's font and colour as the
// line transformers change it (one element per character), and the caret. A line is one row high,
// or as high as its wrapped text with WordWrap; caret, selection and hit testing measure the drawn
// text. A click on a header's '#' run or on a task box goes to the project's element for it.
// It scrolls itself (IScrollInfo) inside the editor's ScrollViewer; VisualTop and the caret
// rectangle are in document coordinates, the geometry builder's rectangles in view coordinates.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>The layers a background renderer can draw on, bottom to top.</summary>
    public enum KnownLayer
    {
        Background,
        Selection,
        Text,
        Caret
    }

    /// <summary>Draws behind or above the text of a TextView.</summary>
    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }

        void Draw(TextView textView, DrawingContext drawingContext);
    }

    /// <summary>Changes the elements of a visual line before it is shown.</summary>
    public interface IVisualLineTransformer
    {
        void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements);
    }

    /// <summary>Shows a TextDocument.</summary>
    public class TextView : FrameworkElement, IScrollInfo
    {
        TextDocument document;
        TextEditorOptions options;
        ReadOnlyCollection<VisualLine> allLines;
        ReadOnlyCollection<VisualLine> visualLines;
        bool visualLinesChangePending;
        bool wordWrap;
        // Wrapped heights by line text, kept from one build of the lines to the next while the
        // width and the font stay, so that an edit formats only the lines it changed.
        Dictionary<string, double> wrappedHeights = new Dictionary<string, double>(), builtHeights;

        public TextView()
        {
            LineTransformers = new ObservableCollection<IVisualLineTransformer>();
            BackgroundRenderers = new ObservableCollection<IBackgroundRenderer>();
            ((ObservableCollection<IVisualLineTransformer>)LineTransformers).CollectionChanged += (s, e) => Redraw();
            ((ObservableCollection<IBackgroundRenderer>)BackgroundRenderers).CollectionChanged += (s, e) => InvalidateVisual();
            Options = new TextEditorOptions();
            LinkTextForegroundBrush = Brushes.Blue;
            ClipToBounds = true;
        }

        public event EventHandler DocumentChanged;
        public event EventHandler VisualLinesChanged;
        public event EventHandler ScrollOffsetChanged;

        /// <summary>The parsed Markdown of the document, shared with the renderers.</summary>
        public talnelor.Ast Ast { get; set; }

        internal TextArea TextArea { get; set; }

        internal List<FoldingManager> FoldingManagers = new List<FoldingManager>();

        public TextDocument Document
        {
            get { return document; }
            set {
                if (document == value)
                    return;
                if (document != null) {
                    document.Changing -= OnDocumentChanged;
                    document.Changed -= OnDocumentChanged;
                }
                document = value;
                if (document != null) {
                    // Lines built before a change are dropped before anyone (the caret) measures it.
                    document.Changing += OnDocumentChanged;
                    document.Changed += OnDocumentChanged;
                }
                Redraw();
                if (DocumentChanged != null)
                    DocumentChanged(this, EventArgs.Empty);
            }
        }

        public TextEditorOptions Options
        {
            get { return options; }
            set {
                if (options != null)
                    options.PropertyChanged -= OnOptionChanged;
                options = value;
                if (options != null)
                    options.PropertyChanged += OnOptionChanged;
                Redraw();
            }
        }

        void OnOptionChanged(object sender, PropertyChangedEventArgs e)
        {
            Redraw();
        }

        void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            Redraw();
        }

        public IList<IVisualLineTransformer> LineTransformers { get; private set; }

        public IList<IBackgroundRenderer> BackgroundRenderers { get; private set; }

        public Brush LinkTextForegroundBrush { get; set; }

        /// <summary>Lines wrap at the viewport's width (the editor's WordWrap).</summary>
        internal bool WordWrap
        {
            get { return wordWrap; }
            set {
                wordWrap = value;
                wrappedHeights.Clear();
                Redraw();
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The lines are built in the font and colour.
            if (e.Property.OwnerType == typeof(TextElement)) {
                wrappedHeights.Clear();
                Redraw();
            }
        }

        /// <summary>Height of one line, from the font family and size.</summary>
        public double DefaultLineHeight
        {
            get {
                FontFamily family = TextElement.GetFontFamily(this);
                return Math.Ceiling(family.LineSpacing * TextElement.GetFontSize(this));
            }
        }

        /// <summary>Redraws every line (the visual lines are built again).</summary>
        public void Redraw()
        {
            allLines = null;
            InvalidateVisualLines();
        }

        void InvalidateVisualLines()
        {
            visualLines = null;
            visualLinesChangePending = true;
            InvalidateMeasure();
            InvalidateVisual();
        }

        public void InvalidateLayer(KnownLayer knownLayer)
        {
            InvalidateVisual();
        }

        /// <summary>The lines in the viewport, top to bottom.</summary>
        public ReadOnlyCollection<VisualLine> VisualLines
        {
            get {
                if (visualLines == null) {
                    double top = scrollOffset.Y, bottom = top + viewport.Height;
                    visualLines = AllLines.Where(l => l.VisualTop + l.Height > top && l.VisualTop < bottom).ToList().AsReadOnly();
                }
                return visualLines;
            }
        }

        /// <summary>The lines of the whole document.</summary>
        ReadOnlyCollection<VisualLine> AllLines
        {
            get {
                if (allLines == null)
                    allLines = BuildVisualLines();
                return allLines;
            }
        }

        ReadOnlyCollection<VisualLine> BuildVisualLines()
        {
            var result = new List<VisualLine>();
            if (document == null)
                return result.AsReadOnly();
            builtHeights = new Dictionary<string, double>();
            List<FoldingSection> folded = FoldingManagers.SelectMany(m => m.AllFoldings)
                .Where(f => f.IsFolded && f.EndOffset <= document.TextLength)
                .OrderBy(f => f.StartOffset).ToList();
            int next = 0;
            double height = DefaultLineHeight;
            double top = options != null ? options.TopOffset : 0;
            DocumentLine line = document.GetLineByNumber(1);
            while (line != null) {
                DocumentLine last = line;
                while (next < folded.Count && folded[next].StartOffset < line.Offset)
                    next++;
                for (int i = next; i < folded.Count && folded[i].StartOffset <= line.EndOffset; i++) {
                    DocumentLine end = document.GetLineByOffset(folded[i].EndOffset);
                    if (end.LineNumber > last.LineNumber)
                        last = end;
                }
                var visualLine = new VisualLine(this, line, last, top, height);
                result.Add(visualLine);
                top += visualLine.Height;
                line = last.NextLine;
            }
            wrappedHeights = builtHeights;
            return result.AsReadOnly();
        }

        /// <summary>The text a visual line shows: its first document line, and " ..." when it ends in a folded section.</summary>
        string LineText(VisualLine line)
        {
            string text = document.GetText(line.StartOffset, line.FirstDocumentLine.Length);
            return line.LastDocumentLine != line.FirstDocumentLine ? text + " ..." : text;
        }

        /// <summary>The height of a line's wrapped text, formatted only when no line of the same text was.</summary>
        internal double WrappedHeight(VisualLine line)
        {
            string key = LineText(line);
            double height;
            if (!wrappedHeights.TryGetValue(key, out height))
                height = line.Text.Height;
            builtHeights[key] = height;
            return height;
        }

        public double DocumentHeight
        {
            get {
                ReadOnlyCollection<VisualLine> lines = AllLines;
                return lines.Count == 0 ? 0 : lines[lines.Count - 1].VisualTop + lines[lines.Count - 1].Height;
            }
        }

        /// <summary>The first visual line that reaches below visualTop (the first or last line past either end).</summary>
        public DocumentLine GetDocumentLineByVisualTop(double visualTop)
        {
            ReadOnlyCollection<VisualLine> lines = AllLines;
            if (lines.Count == 0)
                return null;
            return lines[FindLine(lines, l => l.VisualTop + l.Height > visualTop)].FirstDocumentLine;
        }

        /// <summary>Top of the visual line that shows the document line of that number.</summary>
        public double GetVisualTopByDocumentLine(int line)
        {
            VisualLine visualLine = GetOrConstructVisualLine(document.GetLineByNumber(line));
            return visualLine != null ? visualLine.VisualTop : 0;
        }

        /// <summary>The visual line that shows a document line.</summary>
        public VisualLine GetOrConstructVisualLine(DocumentLine documentLine)
        {
            ReadOnlyCollection<VisualLine> lines = AllLines;
            if (lines.Count == 0)
                return null;
            VisualLine found = lines[FindLine(lines, l => l.LastDocumentLine.LineNumber >= documentLine.LineNumber)];
            return found.FirstDocumentLine.LineNumber <= documentLine.LineNumber && documentLine.LineNumber <= found.LastDocumentLine.LineNumber ? found : null;
        }

        /// <summary>Index of the first line that matches (the last line when none does); lines from there on all match.</summary>
        static int FindLine(ReadOnlyCollection<VisualLine> lines, Func<VisualLine, bool> match)
        {
            return Find(0, lines.Count - 1, i => match(lines[i]));
        }

        /// <summary>The first index from lo up to hi that matches (hi when none before it does); indexes from there on all match.</summary>
        internal static int Find(int lo, int hi, Func<int, bool> match)
        {
            while (lo < hi) {
                int mid = (lo + hi) / 2;
                if (match(mid))
                    hi = mid;
                else
                    lo = mid + 1;
            }
            return lo;
        }

        internal VisualLine GetVisualLineByOffset(int offset)
        {
            return GetOrConstructVisualLine(document.GetLineByOffset(offset));
        }

        /// <summary>The rectangle of the character at offset, in this view's coordinates.</summary>
        internal Rect GetCharacterRect(int offset)
        {
            if (document == null)
                return new Rect(0, 0, 0, DefaultLineHeight);
            VisualLine line = GetVisualLineByOffset(Math.Min(offset, document.TextLength));
            Rect rect = line.GetCharacterRect(offset - line.StartOffset);
            rect.Offset(0, line.VisualTop);
            return rect;
        }

        /// <summary>The line and column under a point of this view.</summary>
        internal TextViewPosition? GetPosition(Point point)
        {
            if (document == null)
                return null;
            VisualLine line = GetOrConstructVisualLine(GetDocumentLineByVisualTop(point.Y + scrollOffset.Y));
            int column = line.GetColumn(new Point(point.X, point.Y + scrollOffset.Y - line.VisualTop), 0.5) + 1;
            return new TextViewPosition(line.FirstDocumentLine.LineNumber, column);
        }

        static readonly Regex clickableRegex = new Regex(@"^(#{1,6})[ \t]|^\s*[-*+] \[([ xX])\]");

        /// <summary>
        /// Where a point of this view shows a header's '#' run or a task box, the project's element
        /// for it (it folds the header's section, or ticks the box); null elsewhere.
        /// </summary>
        VisualLineElement GetClickableElement(Point point)
        {
            if (document == null)
                return null;
            VisualLine line = GetOrConstructVisualLine(GetDocumentLineByVisualTop(point.Y + scrollOffset.Y));
            Match match = clickableRegex.Match(document.GetText(line.StartOffset, line.VisualLength));
            if (!match.Success)
                return null;
            int column = line.GetColumn(new Point(point.X, point.Y + scrollOffset.Y - line.VisualTop), 1);
            if (match.Groups[1].Success && column < match.Groups[1].Length)
                return new VisualLineFoldingHeader(line, match.Groups[1].Length) { foldingManager = FoldingManagers.FirstOrDefault() };
            if (match.Groups[2].Success && column == match.Groups[2].Index)
                return new VisualLineTask(line, 1) { VisualColumn = column, RelativeTextOffset = column };
            return null;
        }

        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            base.OnQueryCursor(e);
            VisualLineElement element = GetClickableElement(e.GetPosition(this));
            if (element != null)
                element.OnQueryCursor(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            VisualLineElement element = GetClickableElement(e.GetPosition(this));
            if (element != null)
                element.OnMouseDown(e);
        }

        /// <summary>How far the view is scrolled.</summary>
        public Vector ScrollOffset
        {
            get { return scrollOffset; }
        }

        /// <summary>Height of the visible part of the view.</summary>
        public double ScrollViewportHeight
        {
            get { return viewport.Height; }
        }

        public void ScrollToTop()
        {
            ((IScrollInfo)this).SetVerticalOffset(0);
        }

        internal void ScrollToVerticalOffset(double offset)
        {
            ((IScrollInfo)this).SetVerticalOffset(offset);
        }

        Size extent, viewport;
        Vector scrollOffset;

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width;
            if (wordWrap && width != viewport.Width) {
                viewport.Width = width;
                wrappedHeights.Clear();
                allLines = null;
            }
            double height = DocumentHeight;
            if (options != null && options.AllowScrollBelowDocument && !double.IsInfinity(availableSize.Height))
                height += availableSize.Height / 2;
            extent = new Size(width, height);
            viewport = new Size(width, double.IsInfinity(availableSize.Height) ? height : availableSize.Height);
            SetScrollOffset(scrollOffset.Y);
            visualLines = null;
            if (visualLinesChangePending) {
                visualLinesChangePending = false;
                if (VisualLinesChanged != null)
                    VisualLinesChanged(this, EventArgs.Empty);
            }
            return new Size(width, Math.Min(height, viewport.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (viewport != finalSize)
                visualLines = null;
            viewport = finalSize;
            SetScrollOffset(scrollOffset.Y);
            return finalSize;
        }

        /// <summary>Scrolls to offset, kept inside the extent; in typewriter mode up to half a viewport above it.</summary>
        void SetScrollOffset(double offset)
        {
            offset = Math.Max(options != null && options.TypeWriterMode ? -viewport.Height / 2 : 0, Math.Min(offset, extent.Height - viewport.Height));
            if (offset != scrollOffset.Y) {
                scrollOffset = new Vector(0, offset);
                InvalidateVisualLines();
                if (ScrollOffsetChanged != null)
                    ScrollOffsetChanged(this, EventArgs.Empty);
            }
            if (scrollOwner != null)
                scrollOwner.InvalidateScrollInfo();
        }

        ScrollViewer scrollOwner;

        ScrollViewer IScrollInfo.ScrollOwner { get { return scrollOwner; } set { scrollOwner = value; } }
        bool IScrollInfo.CanVerticallyScroll { get; set; }
        bool IScrollInfo.CanHorizontallyScroll { get; set; }
        double IScrollInfo.ExtentWidth { get { return extent.Width; } }
        double IScrollInfo.ExtentHeight { get { return extent.Height; } }
        double IScrollInfo.ViewportWidth { get { return viewport.Width; } }
        double IScrollInfo.ViewportHeight { get { return viewport.Height; } }
        double IScrollInfo.HorizontalOffset { get { return 0; } }
        double IScrollInfo.VerticalOffset { get { return scrollOffset.Y; } }
        void IScrollInfo.LineUp() { SetScrollOffset(scrollOffset.Y - DefaultLineHeight); }
        void IScrollInfo.LineDown() { SetScrollOffset(scrollOffset.Y + DefaultLineHeight); }
        void IScrollInfo.PageUp() { SetScrollOffset(scrollOffset.Y - viewport.Height); }
        void IScrollInfo.PageDown() { SetScrollOffset(scrollOffset.Y + viewport.Height); }
        void IScrollInfo.MouseWheelUp() { SetScrollOffset(scrollOffset.Y - SystemParameters.WheelScrollLines * DefaultLineHeight); }
        void IScrollInfo.MouseWheelDown() { SetScrollOffset(scrollOffset.Y + SystemParameters.WheelScrollLines * DefaultLineHeight); }
        void IScrollInfo.LineLeft() { }
        void IScrollInfo.LineRight() { }
        void IScrollInfo.PageLeft() { }
        void IScrollInfo.PageRight() { }
        void IScrollInfo.MouseWheelLeft() { }
        void IScrollInfo.MouseWheelRight() { }
        void IScrollInfo.SetHorizontalOffset(double offset) { }
        void IScrollInfo.SetVerticalOffset(double offset) { SetScrollOffset(offset); }
        Rect IScrollInfo.MakeVisible(Visual visual, Rect rectangle) { return rectangle; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (document == null)
                return;
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            Draw(drawingContext, KnownLayer.Background);
            if (TextArea != null && !TextArea.Selection.IsEmpty) {
                var builder = new BackgroundGeometryBuilder();
                builder.AddSegment(this, TextArea.Selection.SurroundingSegment);
                Geometry selection = builder.CreateGeometry();
                if (selection != null)
                    drawingContext.DrawGeometry(TextArea.SelectionBrush, TextArea.SelectionBorder, selection);
            }
            Draw(drawingContext, KnownLayer.Selection);
            Brush foreground = TextElement.GetForeground(this);
            double top = scrollOffset.Y, bottom = top + viewport.Height;
            foreach (VisualLine line in VisualLines) {
                if (line.VisualTop + line.Height < top || line.VisualTop > bottom)
                    continue;
                FormattedText text = line.Text;
                var origin = new Point(0, line.VisualTop - top);
                foreach (VisualLineElement element in line.Elements.Where(e => e.BackgroundBrush != null))
                    drawingContext.DrawGeometry(element.BackgroundBrush, null, text.BuildHighlightGeometry(origin, element.RelativeTextOffset, element.DocumentLength));
                drawingContext.DrawText(text, origin);
            }
            Draw(drawingContext, KnownLayer.Text);
            if (TextArea != null && TextArea.IsKeyboardFocused) {
                Rect caret = TextArea.Caret.CalculateCaretRectangle();
                caret.Offset(0, -top);
                drawingContext.DrawRectangle(TextArea.Caret.CaretBrush ?? foreground, null, caret);
            }
            Draw(drawingContext, KnownLayer.Caret);
        }

        /// <summary>
        /// The text of a visual line in the view's font and colour, with what the line transformers
        /// changed in its elements (one per character), wrapped at the viewport's width with WordWrap.
        /// </summary>
        internal FormattedText FormatLine(VisualLine line)
        {
            var typeface = new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this), TextElement.GetFontWeight(this), TextElement.GetFontStretch(this));
            Brush foreground = TextElement.GetForeground(this);
            double fontSize = TextElement.GetFontSize(this);
            var formatted = new FormattedText(LineText(line), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            if (wordWrap && viewport.Width > 0) {
                formatted.MaxTextWidth = viewport.Width;
                formatted.Trimming = TextTrimming.None;
            }
            var elements = new List<VisualLineElement>();
            for (int column = 0; column < line.VisualLength; column++) {
                var element = new VisualLineText(line, 1) { VisualColumn = column, RelativeTextOffset = column };
                element.TextRunProperties.SetTypeface(typeface);
                element.TextRunProperties.SetFontRenderingEmSize(fontSize);
                element.TextRunProperties.SetForegroundBrush(foreground);
                elements.Add(element);
            }
            var context = new TextRunConstructionContext { Document = document, VisualLine = line };
            foreach (IVisualLineTransformer transformer in LineTransformers.ToList())
                transformer.Transform(context, elements);
            foreach (VisualLineElement element in elements) {
                VisualLineElementTextRunProperties properties = element.TextRunProperties;
                if (properties.ForegroundBrush != foreground)
                    formatted.SetForegroundBrush(properties.ForegroundBrush, element.RelativeTextOffset, 1);
                if (properties.Typeface != typeface)
                    formatted.SetFontTypeface(properties.Typeface, element.RelativeTextOffset, 1);
                if (properties.FontRenderingEmSize != fontSize)
                    formatted.SetFontSize(properties.FontRenderingEmSize, element.RelativeTextOffset, 1);
                if (properties.TextDecorations != null)
                    formatted.SetTextDecorations(properties.TextDecorations, element.RelativeTextOffset, 1);
            }
            line.Elements = elements;
            return formatted;
        }

        void Draw(DrawingContext drawingContext, KnownLayer layer)
        {
            foreach (IBackgroundRenderer renderer in BackgroundRenderers.Where(r => r.Layer == layer).ToList())
                renderer.Draw(this, drawingContext);
        }
    }
}
