// Stand-in for AvalonEdit's visual lines and their elements, written for this build from the calls
// in src/ (not the library's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>
    /// One shown line: a document line, or several when a folded section joins them.
    /// </summary>
    public sealed class VisualLine
    {
        readonly TextView textView;

        internal VisualLine(TextView textView, DocumentLine firstDocumentLine, DocumentLine lastDocumentLine, double visualTop, double height)
        {
            this.textView = textView;
            FirstDocumentLine = firstDocumentLine;
            LastDocumentLine = lastDocumentLine;
            VisualTop = visualTop;
            Height = textView.WordWrap ? Math.Max(height, textView.WrappedHeight(this)) : height;
        }

        public TextDocument Document
        {
            get { return textView.Document; }
        }

        public DocumentLine FirstDocumentLine { get; private set; }

        public DocumentLine LastDocumentLine { get; private set; }

        public int StartOffset
        {
            get { return FirstDocumentLine.Offset; }
        }

        /// <summary>Top of the line in the view's document coordinates.</summary>
        public double VisualTop { get; private set; }

        public double Height { get; private set; }

        /// <summary>Number of columns shown (the text of the first document line).</summary>
        public int VisualLength
        {
            get { return FirstDocumentLine.Length; }
        }

        FormattedText text;

        /// <summary>The line as drawn, built by the view through its line transformers.</summary>
        internal FormattedText Text
        {
            get { return text ?? (text = textView.FormatLine(this)); }
        }

        /// <summary>The elements the line transformers got, one per column.</summary>
        internal IList<VisualLineElement> Elements { get; set; }

        /// <summary>
        /// The drawn rectangle of the character at a column, relative to the line's top left; past
        /// the last character, an empty one after it.
        /// </summary>
        internal Rect GetCharacterRect(int column)
        {
            column = Math.Max(0, Math.Min(column, VisualLength));
            Geometry geometry = column < VisualLength ? Text.BuildHighlightGeometry(new Point(0, 0), column, 1) : null;
            if (geometry != null)
                return geometry.Bounds;
            if (column == 0)
                return new Rect(0, 0, 0, Height);
            Rect previous = GetCharacterRect(column - 1);
            return new Rect(previous.Right, previous.Top, 0, previous.Height);
        }

        /// <summary>
        /// The first column whose character comes after a point relative to the line's top left
        /// (VisualLength when none does): on a lower row, or on the point's row with the point left
        /// of share of its width. 0.5 gives the nearest caret column, 1 the character under the point.
        /// </summary>
        internal int GetColumn(Point point, double share)
        {
            Rect end = GetCharacterRect(VisualLength);
            double y = Math.Min(point.Y, end.Top + end.Height / 2);
            return TextView.Find(0, VisualLength, column => {
                Rect rect = GetCharacterRect(column);
                return y < rect.Top || (y < rect.Bottom && point.X < rect.Left + rect.Width * share);
            });
        }

        /// <summary>One rectangle per row of the columns startColumn..endColumn, relative to the line's top left.</summary>
        internal List<Rect> GetRects(int startColumn, int endColumn)
        {
            var rects = new List<Rect>();
            int column = Math.Max(0, Math.Min(startColumn, VisualLength));
            int end = Math.Max(column, Math.Min(endColumn, VisualLength));
            while (true) {
                Rect first = GetCharacterRect(column);
                int next = column == end ? end : TextView.Find(column + 1, end, c => GetCharacterRect(c).Top > first.Top);
                double right = next > column ? GetCharacterRect(next - 1).Right : first.Left;
                rects.Add(new Rect(first.Left, first.Top, Math.Max(0, right - first.Left), first.Height));
                if (next == end)
                    return rects;
                column = next;
            }
        }
    }

    /// <summary>What a TextView hands its line transformers.</summary>
    sealed class TextRunConstructionContext : ITextRunConstructionContext
    {
        public TextDocument Document { get; set; }
        public VisualLine VisualLine { get; set; }
    }

    /// <summary>What a transformer or element sees of the line being built.</summary>
    public interface ITextRunConstructionContext
    {
        TextDocument Document { get; }
        VisualLine VisualLine { get; }
    }

    /// <summary>A piece of a visual line with its own text run properties.</summary>
    public abstract class VisualLineElement
    {
        protected VisualLineElement(int visualLength, int documentLength)
        {
            DocumentLength = documentLength;
            TextRunProperties = new VisualLineElementTextRunProperties();
        }

        public int DocumentLength { get; private set; }

        /// <summary>Column of the element in its visual line.</summary>
        public int VisualColumn { get; internal set; }

        /// <summary>Offset of the element from the start of its visual line.</summary>
        public int RelativeTextOffset { get; internal set; }

        public VisualLineElementTextRunProperties TextRunProperties { get; internal set; }

        public Brush BackgroundBrush { get; set; }

        public abstract TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context);

        protected internal virtual void OnQueryCursor(QueryCursorEventArgs e)
        {
        }

        protected internal virtual void OnMouseDown(MouseButtonEventArgs e)
        {
        }
    }

    /// <summary>An element that shows document text as it is.</summary>
    public class VisualLineText : VisualLineElement
    {
        public VisualLineText(VisualLine parentVisualLine, int length) : base(length, length)
        {
            ParentVisualLine = parentVisualLine;
        }

        public VisualLine ParentVisualLine { get; private set; }

        public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            int skip = startVisualColumn - VisualColumn;
            string text = context.Document.GetText(ParentVisualLine.StartOffset + RelativeTextOffset + skip, DocumentLength - skip);
            return new TextCharacters(text, TextRunProperties);
        }
    }

    /// <summary>Text run properties that transformers can change.</summary>
    public class VisualLineElementTextRunProperties : TextRunProperties
    {
        Typeface typeface = new Typeface("Segoe UI");
        double fontRenderingEmSize = 12;
        Brush foregroundBrush = Brushes.Black;
        Brush backgroundBrush;
        TextDecorationCollection textDecorations;

        public override Typeface Typeface
        {
            get { return typeface; }
        }

        public override double FontRenderingEmSize
        {
            get { return fontRenderingEmSize; }
        }

        public override double FontHintingEmSize
        {
            get { return fontRenderingEmSize; }
        }

        public override TextDecorationCollection TextDecorations
        {
            get { return textDecorations; }
        }

        public override Brush ForegroundBrush
        {
            get { return foregroundBrush; }
        }

        public override Brush BackgroundBrush
        {
            get { return backgroundBrush; }
        }

        public override CultureInfo CultureInfo
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public override TextEffectCollection TextEffects
        {
            get { return null; }
        }

        public void SetTypeface(Typeface value)
        {
            typeface = value;
        }

        public void SetFontRenderingEmSize(double value)
        {
            fontRenderingEmSize = value;
        }

        public void SetForegroundBrush(Brush value)
        {
            foregroundBrush = value;
        }

        public void SetTextDecorations(TextDecorationCollection value)
        {
            textDecorations = value;
        }
    }

    /// <summary>
    /// A line transformer that works per document line: ColorizeLine is called for each document
    /// line of the visual line, and ChangeLinePart changes the elements of a range of it.
    /// </summary>
    public abstract class DocumentColorizingTransformer : IVisualLineTransformer
    {
        IList<VisualLineElement> currentElements;

        protected ITextRunConstructionContext CurrentContext { get; private set; }

        public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
        {
            CurrentContext = context;
            currentElements = elements;
            try {
                DocumentLine line = context.VisualLine.FirstDocumentLine;
                while (line != null) {
                    ColorizeLine(line);
                    if (line == context.VisualLine.LastDocumentLine)
                        break;
                    line = line.NextLine;
                }
            }
            finally {
                CurrentContext = null;
                currentElements = null;
            }
        }

        protected abstract void ColorizeLine(DocumentLine line);

        /// <summary>Runs action on each element that overlaps startOffset..endOffset.</summary>
        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            int lineStart = CurrentContext.VisualLine.StartOffset;
            foreach (VisualLineElement element in currentElements) {
                int elementStart = lineStart + element.RelativeTextOffset;
                if (elementStart < endOffset && elementStart + element.DocumentLength > startOffset)
                    action(element);
            }
        }
    }
}
