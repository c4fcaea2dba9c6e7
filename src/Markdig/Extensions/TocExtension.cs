/*
 * Adds a {{TOC}} placeholder to Markdig. TocBlockParser turns the placeholder line into an empty
 * TocBlock, and the DocumentProcessed handler appends every heading of the parsed document to
 * Entries. HtmlTocRenderer later writes Entries as nested lists inside a nav element. Parsing
 * finishes before rendering starts, so the list is complete by the time the block is written.
 * Entries keeps growing from one document to the next until ClearEntries is called.
 */
using System.Collections.Generic;
using Markdig.Parsers;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;

namespace Markdig.Extensions
{
    /// <summary>
    /// A line holding only {{TOC}} becomes a nested list of links to the document's headings.
    /// The headings are collected into Entries when a document has been parsed; ClearEntries
    /// empties them before the next conversion.
    /// </summary>
    public class TocExtension : IMarkdownExtension
    {
        public List<HeadingBlock> Entries { get; } = new List<HeadingBlock>();

        public void ClearEntries()
        {
            Entries.Clear();
        }

        public void Setup(MarkdownPipelineBuilder pipeline)
        {
            // The Contains check stops a repeated Setup from registering a second parser.
            // Inserting before the paragraph parser lets the placeholder line be claimed before it
            // turns into paragraph text.
            if (!pipeline.BlockParsers.Contains<TocBlockParser>())
            {
                pipeline.BlockParsers.InsertBefore<ParagraphBlockParser>(new TocBlockParser());
            }
            // This appends rather than replaces, so a second Parse without ClearEntries also lists
            // the earlier document's headings.
            pipeline.DocumentProcessed += document => Entries.AddRange(document.Descendants<HeadingBlock>());
        }

        public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
        {
            var htmlRenderer = renderer as HtmlRenderer;
            if (htmlRenderer != null && !htmlRenderer.ObjectRenderers.Contains<HtmlTocRenderer>())
            {
                // Placed at the front of the renderer list; the Contains check stops a second
                // Setup from adding another one.
                htmlRenderer.ObjectRenderers.Insert(0, new HtmlTocRenderer(this));
            }
        }
    }

    public class TocBlock : LeafBlock
    {
        public TocBlock(BlockParser parser) : base(parser)
        {
            ProcessInlines = false;
        }
    }

    public class TocBlockParser : BlockParser
    {
        public TocBlockParser()
        {
            OpeningCharacters = new[] { '{' };
        }

        public override BlockState TryOpen(BlockProcessor processor)
        {
            // Only a line that is exactly {{TOC}} after trimming qualifies; indented code lines
            // and lines with any other text are left to other parsers.
            if (processor.IsCodeIndent || processor.Line.ToString().Trim() != "{{TOC}}")
            {
                return BlockState.None;
            }
            processor.NewBlocks.Push(new TocBlock(this)
            {
                Span = new SourceSpan(processor.Start, processor.Line.End),
                Line = processor.LineIndex,
                Column = processor.Column
            });
            // BreakDiscard consumes the line and closes the block at once, so the block never
            // takes in further lines.
            return BlockState.BreakDiscard;
        }
    }

    public class HtmlTocRenderer : HtmlObjectRenderer<TocBlock>
    {
        private readonly TocExtension extension;

        public HtmlTocRenderer(TocExtension extension)
        {
            this.extension = extension;
        }

        protected override void Write(HtmlRenderer renderer, TocBlock obj)
        {
            renderer.Write("<nav class=\"toc\"").WriteAttributes(obj).Write(">");
            // levels holds the heading level of each open ul, innermost on top. Headings at levels
            // 1, 2, 2, 1 produce <ul><li>A<ul><li>B</li><li>C</li></ul></li><li>D</li></ul>.
            var levels = new Stack<int>();
            foreach (var heading in extension.Entries)
            {
                while (levels.Count > 0 && levels.Peek() > heading.Level)
                {
                    renderer.Write("</li></ul>");
                    levels.Pop();
                }
                if (levels.Count == 0 || levels.Peek() < heading.Level)
                {
                    renderer.Write("<ul>");
                    levels.Push(heading.Level);
                }
                else
                {
                    renderer.Write("</li>");
                }
                // A heading without an id links to a bare #.
                renderer.Write("<li><a href=\"#").WriteEscapeUrl(heading.GetAttributes().Id ?? "").Write("\">");
                renderer.WriteLeafInline(heading);
                renderer.Write("</a>");
            }
            while (levels.Count > 0)
            {
                renderer.Write("</li></ul>");
                levels.Pop();
            }
            renderer.WriteLine("</nav>");
        }
    }
}
