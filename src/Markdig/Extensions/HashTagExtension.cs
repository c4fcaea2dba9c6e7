/*
 * Adds an inline parser that turns '#' followed by a word into a HashTagInline, and an HTML
 * renderer that writes each tag as a span or writes nothing. The renderer keeps the extension
 * object and reads Hide at each write, so the setting applies to every later render through the
 * same pipeline.
 */
using Markdig.Helpers;
using Markdig.Parsers;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;

namespace Markdig.Extensions
{
    /// <summary>
    /// A # after a space or at the start, followed by letters, digits, '_' or '-', is a hashtag:
    /// rendered as a "hashtag" span, or left out when Hide is set (the HideHashtags setting).
    /// </summary>
    public class HashTagExtension : IMarkdownExtension
    {
        public bool Hide { get; set; }

        public void Setup(MarkdownPipelineBuilder pipeline)
        {
            pipeline.InlineParsers.AddIfNotAlready<HashTagParser>();
        }

        public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
        {
            var htmlRenderer = renderer as HtmlRenderer;
            if (htmlRenderer != null && !htmlRenderer.ObjectRenderers.Contains<HtmlHashTagRenderer>())
            {
                // Inserted at index 0 so it comes first among the object renderers; the Contains
                // check keeps a repeated Setup from adding a second one.
                htmlRenderer.ObjectRenderers.Insert(0, new HtmlHashTagRenderer(this));
            }
        }
    }

    public class HashTagInline : LeafInline
    {
        public string Tag { get; set; }
    }

    public class HashTagParser : InlineParser
    {
        public HashTagParser()
        {
            OpeningCharacters = new[] { '#' };
        }

        private static bool isTagChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '-';
        }

        public override bool Match(InlineProcessor processor, ref StringSlice slice)
        {
            // The character before '#' must be whitespace or zero, as at the start of the text,
            // and the one after must be a letter or digit, so "a#b" and "# Title" are not tags.
            if (!slice.PeekCharExtra(-1).IsWhiteSpaceOrZero() || !char.IsLetterOrDigit(slice.PeekChar()))
            {
                return false;
            }
            int start = slice.Start;
            int end = start + 1;
            while (end <= slice.End && isTagChar(slice.Text[end]))
            {
                end++;
            }
            int line, column;
            // For "#ab", start is at '#' and end stops 3 further on, so Tag is "ab" and the span
            // runs from the '#' to the 'b'.
            var position = processor.GetSourcePosition(start, out line, out column);
            processor.Inline = new HashTagInline
            {
                Tag = slice.Text.Substring(start + 1, end - start - 1),
                Span = new SourceSpan(position, position + end - start - 1),
                Line = line,
                Column = column
            };
            // Moves past the tag so inline parsing resumes after it.
            slice.Start = end;
            return true;
        }
    }

    public class HtmlHashTagRenderer : HtmlObjectRenderer<HashTagInline>
    {
        private readonly HashTagExtension extension;

        public HtmlHashTagRenderer(HashTagExtension extension)
        {
            this.extension = extension;
        }

        protected override void Write(HtmlRenderer renderer, HashTagInline obj)
        {
            if (!extension.Hide)
            {
                renderer.Write("<span class=\"hashtag\">#").WriteEscape(obj.Tag).Write("</span>");
            }
        }
    }
}
