/*
 * Adds a block parser that turns a line of just "+++" into an empty PageBreakBlock, and a renderer
 * that writes that block as a div with a page-break-after style.
 */
using Markdig.Parsers;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;

namespace Markdig.Extensions
{
    /// <summary>
    /// A line holding only +++ becomes a page break in print and PDF.
    /// </summary>
    public class PageBreakExtension : IMarkdownExtension
    {
        public void Setup(MarkdownPipelineBuilder pipeline)
        {
            if (!pipeline.BlockParsers.Contains<PageBreakParser>())
            {
                // Placed before the paragraph parser, so "+++" is tried as a break before it could
                // become paragraph text.
                pipeline.BlockParsers.InsertBefore<ParagraphBlockParser>(new PageBreakParser());
            }
        }

        public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
        {
            var htmlRenderer = renderer as HtmlRenderer;
            if (htmlRenderer != null && !htmlRenderer.ObjectRenderers.Contains<HtmlPageBreakRenderer>())
            {
                htmlRenderer.ObjectRenderers.Insert(0, new HtmlPageBreakRenderer());
            }
        }
    }

    public class PageBreakBlock : LeafBlock
    {
        public PageBreakBlock(BlockParser parser) : base(parser)
        {
            ProcessInlines = false;
        }
    }

    public class PageBreakParser : BlockParser
    {
        public PageBreakParser()
        {
            // Only lines whose first character is '+' reach TryOpen.
            OpeningCharacters = new[] { '+' };
        }

        public override BlockState TryOpen(BlockProcessor processor)
        {
            // Indented code lines are skipped; surrounding spaces are allowed but nothing else, so
            // "+++" breaks while "++++" or "+++ x" does not.
            if (processor.IsCodeIndent || processor.Line.ToString().Trim() != "+++")
            {
                return BlockState.None;
            }
            processor.NewBlocks.Push(new PageBreakBlock(this)
            {
                Span = new SourceSpan(processor.Start, processor.Line.End),
                Line = processor.LineIndex,
                Column = processor.Column
            });
            // BreakDiscard consumes the line and closes the block at once, so a break covers
            // exactly one line.
            return BlockState.BreakDiscard;
        }
    }

    public class HtmlPageBreakRenderer : HtmlObjectRenderer<PageBreakBlock>
    {
        protected override void Write(HtmlRenderer renderer, PageBreakBlock obj)
        {
            // WriteAttributes adds any attributes attached to the block before the tag closes.
            renderer.Write("<div class=\"page-break\" style=\"page-break-after: always;\"").WriteAttributes(obj).WriteLine("></div>");
        }
    }
}
