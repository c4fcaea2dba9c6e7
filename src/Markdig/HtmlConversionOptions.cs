using Markdig.Renderers.Html;
using Markdig.Syntax;

namespace Markdig
{
    public enum HtmlConversionOptions
    {
        None,
        GenerateSourceIndex
    }

    public static class HtmlConversionExtensions
    {
        /// <summary>
        /// The attribute that carries a block's offset in the converted markdown; the preview's
        /// scroll sync (scrollhelpers.js) reads it.
        /// </summary>
        public const string SourceIndexAttribute = "data-source-index";

        extension(Markdown)
        {
            /// <summary>
            /// Converts like Markdown.ToHtml; with GenerateSourceIndex every block also gets its
            /// source offset as the data-source-index attribute.
            /// </summary>
            public static string ToHtml(string markdown, HtmlConversionOptions options, MarkdownPipeline pipeline)
            {
                var document = Markdown.Parse(markdown, pipeline);
                if (options == HtmlConversionOptions.GenerateSourceIndex)
                {
                    foreach (var block in document.Descendants<Block>())
                    {
                        block.GetAttributes().AddProperty(SourceIndexAttribute, block.Span.Start.ToString());
                    }
                }
                return Markdown.ToHtml(document, pipeline);
            }
        }
    }
}
