/*
 * Adds a block parser that claims the first line of a document, and the lines after it, while each
 * looks like "Key: Value", plus a renderer that writes nothing for that block. The lines are kept
 * as a MetaDataBlock with their span but without inline parsing, so they are left out of the HTML
 * output.
 */
using Markdig.Parsers;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;

namespace Markdig.Extensions
{
    /// <summary>
    /// The "Key: Value" lines at the top of a document are metadata (read by MarkDownConverter)
    /// and are not rendered. As in MarkDownConverter, the block ends at the first line that is
    /// shorter than 3 characters, has no ':' or starts with '#'.
    /// </summary>
    public class MetaDataExtension : IMarkdownExtension
    {
        public void Setup(MarkdownPipelineBuilder pipeline)
        {
            if (!pipeline.BlockParsers.Contains<MetaDataParser>())
            {
                // Inserted at index 0 so it is tried ahead of the other block parsers.
                pipeline.BlockParsers.Insert(0, new MetaDataParser());
            }
        }

        public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
        {
            var htmlRenderer = renderer as HtmlRenderer;
            if (htmlRenderer != null && !htmlRenderer.ObjectRenderers.Contains<HtmlMetaDataRenderer>())
            {
                htmlRenderer.ObjectRenderers.Insert(0, new HtmlMetaDataRenderer());
            }
        }
    }

    public class MetaDataBlock : LeafBlock
    {
        public MetaDataBlock(BlockParser parser) : base(parser)
        {
            ProcessInlines = false;
        }
    }

    public class MetaDataParser : BlockParser
    {
        private static bool isMetaDataLine(string line)
        {
            // A line fails when its trimmed text is under 3 characters, it has no ':' or it starts
            // with '#'; e.g. "Tags: a" passes, while an empty line or "# Title" ends the block.
            return !(line.Trim().Length < 3 || !line.Contains(":") || line.StartsWith("#"));
        }

        public override BlockState TryOpen(BlockProcessor processor)
        {
            // Only the document's first line can open the block.
            if (processor.LineIndex != 0 || !isMetaDataLine(processor.Line.ToString()))
            {
                return BlockState.None;
            }
            processor.NewBlocks.Push(new MetaDataBlock(this)
            {
                Span = new SourceSpan(processor.Start, processor.Line.End),
                Line = processor.LineIndex,
                Column = processor.Column
            });
            // ContinueDiscard consumes the line and keeps the block open for TryContinue.
            return BlockState.ContinueDiscard;
        }

        public override BlockState TryContinue(BlockProcessor processor, Block block)
        {
            if (!isMetaDataLine(processor.Line.ToString()))
            {
                // Returning None closes the block and leaves this line to the other parsers.
                return BlockState.None;
            }
            block.UpdateSpanEnd(processor.Line.End);
            return BlockState.ContinueDiscard;
        }
    }

    public class HtmlMetaDataRenderer : HtmlObjectRenderer<MetaDataBlock>
    {
        protected override void Write(HtmlRenderer renderer, MetaDataBlock obj)
        {
        }
    }
}
