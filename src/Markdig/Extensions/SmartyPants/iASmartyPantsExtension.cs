using System.Collections.Generic;
using Markdig.Helpers;
using Markdig.Parsers;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;

namespace Markdig.Extensions.SmartyPants
{
    /// <summary>
    /// SmartyPants with default options, so that the pipeline builder can create it; the quote
    /// entities are set through Options.Mapping (MarkDownConverter.SetQuotesStyle). Markdig's own
    /// parser never yields SmartyPantType.Quote, so its parser is replaced by one that does.
    /// </summary>
    public class iASmartyPantsExtension : SmartyPantsExtension, IMarkdownExtension
    {
        public iASmartyPantsExtension() : base(new SmartyPantOptions())
        {
        }

        void IMarkdownExtension.Setup(MarkdownPipelineBuilder pipeline)
        {
            base.Setup(pipeline);
            pipeline.InlineParsers.Replace<SmartyPantsInlineParser>(new iASmartyPantsInlineParser());
        }
    }

    /// <summary>
    /// An apostrophe inside a word ("it's") or before a word with no quote closing it ("'90s") is
    /// a SmartyPantType.Quote. Markdig's parser takes neither: it declines a ' inside a word, and
    /// turns a left quote that nothing closes back into a straight '.
    /// </summary>
    public class iASmartyPantsInlineParser : SmartyPantsInlineParser
    {
        public override bool Match(InlineProcessor processor, ref StringSlice slice)
        {
            // Runs before the base's end-of-block handler, which Match subscribes with its state.
            if (processor.ParserStates[Index] == null)
            {
                processor.Block.ProcessInlinesEnd -= apostrophesBeforeWords;
                processor.Block.ProcessInlinesEnd += apostrophesBeforeWords;
            }
            var start = slice;
            if (base.Match(processor, ref slice))
            {
                return true;
            }
            slice = start;
            if (slice.CurrentChar != '\'' || !char.IsLetterOrDigit(slice.PeekCharExtra(-1)) || !char.IsLetterOrDigit(slice.PeekChar()))
            {
                return false;
            }
            int line, column;
            var position = processor.GetSourcePosition(slice.Start, out line, out column);
            processor.Inline = new SmartyPant
            {
                Type = SmartyPantType.Quote,
                OpeningCharacter = '\'',
                Span = new SourceSpan(position, position),
                Line = line,
                Column = column
            };
            slice.SkipChar();
            return true;
        }

        private void apostrophesBeforeWords(InlineProcessor processor, Inline inline)
        {
            processor.Block.ProcessInlinesEnd -= apostrophesBeforeWords;
            var pants = processor.ParserStates[Index] as List<SmartyPant>;
            if (pants == null)
            {
                return;
            }
            // Each right quote closes the nearest open left quote; the left quotes left open are
            // apostrophes, taken out of the base's list so that it does not make them literal.
            var open = new Stack<SmartyPant>();
            foreach (var pant in pants)
            {
                if (pant.Type == SmartyPantType.LeftQuote)
                {
                    open.Push(pant);
                }
                else if (pant.Type == SmartyPantType.RightQuote && open.Count > 0)
                {
                    open.Pop();
                }
            }
            foreach (var pant in open)
            {
                pant.Type = SmartyPantType.Quote;
                pants.Remove(pant);
            }
        }
    }
}
