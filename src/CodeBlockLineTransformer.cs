/*
 * Switches editor lines that lie inside a Markdown code block to a monospace typeface. The
 * constructor adds the instance to the text view's line transformers, so the editor then calls
 * ColorizeLine for each line it renders. ColorizeLine compares the source spans of the code blocks
 * in the shared Ast's current tree with the line's offsets. Because that tree is replaced only
 * after a background parse, the typeface can briefly follow older text.
 */
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using Markdig.Syntax;
using System;
using System.Windows.Media;

namespace talnelor
{
    class CodeBlockLineTransformer : DocumentColorizingTransformer
    {
        public Ast Ast { get; set; }

        private TextView textView;
        private TextArea textArea;
        private Typeface regularMono;
        private Typeface retinaMono;

        public CodeBlockLineTransformer(TextView textView, TextArea area)
        {
            if (textView == null)
                throw new ArgumentNullException("textView");
            if (area == null)
                throw new ArgumentNullException("textArea");
            this.textView = textView;
            this.textArea = area;

            // From here on the view calls ColorizeLine for every line it renders.
            textArea.TextView.LineTransformers.Add(this);
            regularMono = new Typeface(new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Mono 20"), textArea.FontStyle, textArea.FontWeight, textArea.FontStretch);
            retinaMono = new Typeface(new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Mono Text 5"), textArea.FontStyle, textArea.FontWeight, textArea.FontStretch);
        }

        protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
        {
            if (this.Ast == null)
            {
                return;
            }
            if (this.Ast.Document == null)
            {
                return;
            }
            // Blocks come in document order. A block overlaps the line when its end (Start +
            // Length) lies past the line start; for example, a block covering 10..40 affects a
            // line starting at 30.
            foreach (CodeBlock block in this.Ast?.Document?.Descendants<CodeBlock>())
            {
                if (block != null && block.Span.Start + block.Span.Length >
                line.Offset)
                {
                    // Blocks after this one start even later, so none of them can touch this line
                    // and the scan stops.
                    if (block.Span.Start > line.Offset + line.Length)
                    {
                        break;
                    }
                    // The whole line gets the monospace typeface, not just the part that overlaps
                    // the block.
                    ChangeLinePart(line.Offset, line.Offset + line.Length,
                    (element) =>
                    {
                        element.TextRunProperties.SetTypeface(regularMono);
                    });
                }
            }
        }
    }
}
