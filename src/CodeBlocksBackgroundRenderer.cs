/*
 * Paints a full-width shaded band behind each visible line that falls inside a Markdown code
 * block, using spans from the shared Ast's latest parsed tree. It draws on the background layer
 * and skips lines whose end is hidden by a fold. DarkMode picks the colour: a change rebuilds the
 * brush and invalidates that layer so the new colour is painted on the next render.
 */
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Rendering;
using Markdig.Syntax;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace talnelor
{
    class CodeBlocksBackgroundRenderer : IBackgroundRenderer
    {
        public Ast Ast { get; set; }
        public Brush BackgroundBrush { get; private set; }
        private bool darkMode;
        /// <summary>
        /// Assigning the current value does nothing. A real change swaps the brush and redraws only
        /// the background layer.
        /// </summary>
        public bool DarkMode
        {
            get
            {
                return this.darkMode;

            }
            set
            {
                if (this.darkMode != value)
                {
                    this.darkMode = value;
                    SetBackgroundBrush();
                    this.textView.InvalidateLayer(Layer);
                }
            }
        }
        private TextView textView;
        private TextArea textArea;
        private FoldingManager manager;
        public KnownLayer Layer
        {
            get ///Layer on which this background renderer should draw.
            {
                return KnownLayer.Background;
            }
        }
        public CodeBlocksBackgroundRenderer(TextView textView, TextArea area, FoldingManager foldingManager)
        {
            if (textView == null)
                throw new ArgumentNullException("textView");
            if (area == null)
                throw new ArgumentNullException("textArea");
            this.textView = textView;
            this.textArea = area;
            this.manager = foldingManager;
            // The brush has to exist before the first Draw, so it is built here for light mode,
            // because darkMode starts out false.
            SetBackgroundBrush();
        }
        private void SetBackgroundBrush()
        {
            if (darkMode)
            {
                BackgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF252525"));
            }
            else
            {

                BackgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0F0"));
            }
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (this.Ast == null)
            {
                return;
            }
            if (this.Ast.Document == null)
            {
                return;
            }
            // Only visible lines are visited. A VisualLine can cover several document lines when
            // text is folded, so its end is read from LastDocumentLine.
            foreach (VisualLine line in textView.VisualLines)
            {
                // A line that yields no rectangle for its first visual columns has no on-screen
                // position, so it is skipped. Otherwise the rectangle's Top anchors the band.
                Rect firstRect = BackgroundGeometryBuilder.GetRectsFromVisualSegment(textView, line, 0, 1000).FirstOrDefault();
                if (firstRect == default(Rect))
                    continue;
                foreach (CodeBlock block in this.Ast?.Document?.Descendants<CodeBlock>())
                {
                    // A line whose end is folded gets no band. The check does not depend on the
                    // block, so every block is skipped for such a line.
                    if (manager.IsOffsetFolded(line.LastDocumentLine.EndOffset))
                    {
                        continue;
                    }
                    // A block overlaps when it ends past the visual line's start. Blocks come in
                    // document order, so the first block that starts after the line's last
                    // character ends the scan.
                    if (block != null && block.Span.Start + block.Span.Length >
                    line.StartOffset)
                    {
                        if (block.Span.Start > line.LastDocumentLine.EndOffset)
                        {
                            break;
                        }
                        // Counts from the line start to the block end; for example, a block at
                        // 100..150 and a line starting at 120 give 30 characters. If that runs
                        // past the document end, the span no longer fits the current text, so
                        // painting stops for this line.
                        int elementLength = block.Span.Start + block.Span.Length -
                        line.StartOffset;

                        if (line.StartOffset + elementLength > textView.Document.TextLength)
                        {
                            break;
                        }
                        string text = textView.Document.GetText(line.StartOffset,
                        elementLength);
                        // If only whitespace lies between the line start and the block end, the
                        // line is treated as outside the block and no band is drawn.
                        if (string.IsNullOrWhiteSpace(text))
                            break;
                        // The band starts at eight times HeaderIndent, begins 3 units above the
                        // line top and is one unit taller than the line. It spans the view's full
                        // width, so neighbouring lines join into one block.
                        drawingContext.DrawRectangle(BackgroundBrush, null, new
                            Rect(textView.Options.HeaderIndent * 8, firstRect.Top - 3, textView.ActualWidth, line.Height + 1));
                    }
                }
            }
        }
    }
}
