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
            Height = height;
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

        internal double GetX(int offset)
        {
            int column = Math.Max(0, Math.Min(offset - StartOffset, VisualLength));
            return column * textView.WideSpaceWidth;
        }

        internal double GetXByColumn(int visualColumn)
        {
            return Math.Max(0, Math.Min(visualColumn, VisualLength)) * textView.WideSpaceWidth;
        }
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
