using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using Markdig.Extensions.Mathematics;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace talnelor
{
    /// <summary>
    /// Class that highlights the parts of speech (noun, verb, etc.) in a document, using
    /// the AvalonEdit library
    /// </summary>
    internal class SyntaxControlColorizingTransformer : DocumentColorizingTransformer
    {
        private readonly TextView textView;
        private readonly TextArea textArea;
        private readonly NlpManager nlpManager;
        private readonly Ast ast;
        private readonly FocusModeDocumentColorizingTransformer focusTransformer;
        private readonly Regex htmlTagsRegex;
        private readonly SyntaxControlPreProcessor preProcessor;

        public SyntaxControlColorizingTransformer(TextView textView, TextArea area, NlpManager manager, 
            Ast ast, FocusModeDocumentColorizingTransformer focusTransformer)
        {
            if (textView == null)
            {
                throw new ArgumentNullException("textView");
            }

            if (area == null)
            {
                throw new ArgumentNullException("textArea");
            }

            this.nlpManager = manager;
            this.textView = textView;
            this.textArea = area;
            this.ast = ast;
            this.focusTransformer = focusTransformer;
            this.textArea.TextView.LineTransformers.Add(this);
            // Only the listed element names and HTML comments count as tags; any other
            // angle-bracket text stays eligible for colouring. Compiled once because it runs for
            // every word of every rendered line.
            this.htmlTagsRegex = new Regex(@"<(/?(a|iframe|img|input|b|strong|i|em|span|mark|sub|sup|code|s|del|br|hr|p|h[1-6]|pre|ul|li|figure|figcaption|dt|dd|dl|blockquote|table|th|tr|td|col|colgroup|div|nav|dialog|base|address|section|article|aside|kbd|details|summary)(?:\s+?.*?)?|!--.*?--)>", RegexOptions.Compiled);
            this.preProcessor = new SyntaxControlPreProcessor();
        }

        /// <summary>
        /// Retrieves the Brush object for a specific PartOfSpeech object
        /// </summary>
        /// <param name="part">The <see cref="PartOfSpeech"> we will use to perform the query</param>
        /// <returns>A <see cref="SolidColorBrush"> object with the related brush</returns>
        private SolidColorBrush GetBrush(PartOfSpeech part)
        {
            ResourceDictionary resourceDictionary = App.Current.Resources;
            switch (part)
            {
                case PartOfSpeech.Noun:
                    return (SolidColorBrush)resourceDictionary["nounsBrush"];
                case PartOfSpeech.Verb:
                    return (SolidColorBrush)resourceDictionary["verbsBrush"];
                case PartOfSpeech.Conjunction:
                    return (SolidColorBrush)resourceDictionary["conjunctionsBrush"];
                case PartOfSpeech.Adjective:
                    return (SolidColorBrush)resourceDictionary["adjectivesBrush"];
                case PartOfSpeech.Adverb:
                    return (SolidColorBrush)resourceDictionary["adverbsBrush"];
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Check if a given offset is inside the scopre of a code block or inline code or a math block or inline
        /// </summary>
        /// <param name="offset">The offset we want to check</param>
        /// <returns>Whether the offset falls inside a code or math section</returns>
        private bool IsOffsetInCodeOrMath(Int32 offset)
        {
            // The offset is shifted back one so a caret-style position just past a node's end
            // still counts as inside it. The scan relies on descendants arriving in document
            // order: the first node starting after the offset ends the search with false.
            offset--;
            if ((this.ast == null) || (this.ast.Document == null))
            {
                return false;
            }

            foreach (MarkdownObject node in this.ast.Document?.Descendants())
            {
                if (node != null && node.Span != null)
                {
                    // Only nodes whose span reaches past the offset are considered; nodes ending
                    // before it are skipped.
                    if (node.Span.Start + node.Span.Length > offset)
                    {
                        if (node.Span.Start > offset)
                        {
                            return false;
                        }

                        // A containing paragraph or other block does not stop the scan, so a code
                        // or math node nested deeper can still return true.
                        if (node is CodeBlock || node is CodeInline || node is MathInline || node is MathBlock)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check if a given is offset within a recognizable HTML tag from a given string
        /// </summary>
        /// <param name="offset">The offset of interest</param>
        /// <param name="text">The text we want to check</param>
        /// <returns>Whether a given offset falls in a HTML tag from a recognized format</returns>
        private bool IsOffsetInHtmlTag(Int32 offset, String text)
        {
            // The regex runs over the whole line on every call, so each word in a line re-matches
            // the full text.
            MatchCollection matches = this.htmlTagsRegex.Matches(text);

            foreach (Match match in matches)
            {
                // The end bound is exclusive: the '>' of a tag is inside it, the character after
                // it is not.
                if ((match.Index <= offset) && (match.Index + match.Length > offset))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check whether a given offset should have its foreground colored by us
        /// </summary>
        /// <param name="baseOffset">The base offset from where to start check</param>
        /// <param name="internalOffset">The <b>internal</b> offset from which we will check</param>
        /// <param name="text">The text we want to check</param>
        /// <returns></returns>
        private Boolean ShouldColorizeOffset(Int32 baseOffset, Int32 internalOffset, String text)
        {
            // Code, math and focus checks use absolute document offsets, while the HTML and tag
            // checks use offsets relative to the line text.
            Int32 offset = baseOffset + internalOffset;

            Boolean isInCodeOrMath = IsOffsetInCodeOrMath(offset);
            Boolean isOutOfFocus = this.focusTransformer.IsOffsetFadedOut(offset);
            Boolean isInHTMLTag = IsOffsetInHtmlTag(internalOffset, text);
            Boolean isInTag = IsOffsetInTag(internalOffset, text);

            return !isInCodeOrMath && !isOutOfFocus && !isInHTMLTag && !isInTag;
        }

        /// <summary>
        /// Determines whether a given offset is inside or not of a tag
        /// </summary>
        private Boolean IsOffsetInTag(Int32 offset, String text)
        {
            // For now, we will consider a tag when the character before the offset is '#'
            if (offset > 0 && text[offset - 1] == '#')
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validates an offset to be the beginning of the line or later
        /// </summary>
        /// <param name="line">The <see cref="DocumentLine"> that gives the context</param>
        /// <param name="offset">The offset we want to validate</param>
        /// <returns></returns>
        private int ValidateStartOffset(DocumentLine line, Int32 offset)
        {
            // Clamps to the line so ChangeLinePart never receives a position before the line being
            // colourized.
            return Math.Max(line.Offset, offset);
        }

        /// <summary>
        /// Validates an offset to be within the line end
        /// </summary>
        /// <param name="line">The <see cref="DocumentLine"> that gives the context</param>
        /// <param name="offset">The offset we want to validate</param>
        /// <returns></returns>
        private int ValidateEndOffset(DocumentLine line, Int32 offset)
        {
            // Clamps to the line end; a translated offset plus word length can run past it.
            return Math.Min(line.EndOffset, offset);
        }

        /// <summary>
        /// Colorizes a given line that we expect to use (colorizing all not interesting items)
        /// </summary>
        /// <param name="line">The <see cref="DocumentLine"> we would like to check</param>
        protected override void ColorizeLine(DocumentLine line)
        {
            // Both the global highlighting switch and the syntax-control setting must be on.
            if (!App.UserSettings.IsHighlightingOn() || !App.UserSettings.UseSyntaxControl)
            {
                return;
            }

            if (line == null || this.textArea == null || this.textArea.Document == null || 
                this.nlpManager == null)
            {
                return;
            }

            string lineText = this.textArea.Document.GetText(line);

            // NLP runs on the preprocessed text, but HTML and tag checks use the raw line text, so
            // offsets are translated back before colouring.
            string text = this.preProcessor.Parse(lineText);

            // We won't process content lines (lines that only have media
            // content in them)
            if (MarkDownConverter.IsContentBlockLine(lineText))
            {
                return;
            }

            string[] sentences = this.nlpManager.SplitSentences(text);

            Int32 previousOffset = 0;
            Int32 currentOffset = 0;
            foreach (var sentence in sentences)
            {
                if (String.IsNullOrEmpty(sentence))
                {
                    continue;
                }

                // ignore table of contents tag
                if (sentence == "{{TOC}}")
                {
                    continue;
                }

                string[] words = this.nlpManager.TokenizeSentence(sentence);
                string[] taggedWords = this.nlpManager.PosTagTokens(words);

                for (var i = 0; i < taggedWords.Length; i++)
                {
                    // Searching from the end of the previous word keeps repeated words mapped to
                    // successive occurrences. If a token is not found, IndexOf returns -1 and the
                    // search restarts near the line start.
                    previousOffset = text.IndexOf(words[i], previousOffset);
                    // Maps the position in preprocessed text back to the position in the raw line.
                    currentOffset = this.preProcessor.TranslateOffset(previousOffset);
                    // From here previousOffset points just past the word; ShouldColorizeOffset
                    // tests the word's start in the raw line.
                    previousOffset += words[i].Length;

                    // Do not match codeblock deletions etc...
                    if (ShouldColorizeOffset(line.Offset, currentOffset, lineText) && !words[i].StartsWith("#") && words[i] != ">")
                    {
                        // Penn Treebank tag prefixes select the group: NN for nouns, JJ
                        // adjectives, RB adverbs, VB verbs, CC coordinating conjunctions. Only the
                        // first matching enabled group colours the word.
                        if (taggedWords[i].StartsWith("NN") /* noun */ && App.UserSettings.HighlightNouns)
                        {
                            // For a word "cat" at translated offset 4 on a line starting at 100,
                            // the coloured range is 104 to 107.
                            ChangeLinePart(this.ValidateStartOffset(line, line.Offset + currentOffset), this.ValidateEndOffset(line, line.Offset + currentOffset + words[i].Length), (VisualLineElement element) =>
                           {
                               element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Noun));
                           });
                        }
                        else if (taggedWords[i].StartsWith("JJ") /* adjective */ && App.UserSettings.HighlightAdjectives)
                        {
                            ChangeLinePart(this.ValidateStartOffset(line, line.Offset + currentOffset), this.ValidateEndOffset(line, line.Offset + currentOffset + words[i].Length), (VisualLineElement element) =>
                            {
                                element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Adjective));
                            });
                        }
                        else if (taggedWords[i].StartsWith("RB") /* adverb */ && App.UserSettings.HighlightAdverbs)
                        {
                            ChangeLinePart(this.ValidateStartOffset(line, line.Offset + currentOffset), this.ValidateEndOffset(line, line.Offset + currentOffset + words[i].Length), (VisualLineElement element) =>
                            {
                                element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Adverb));
                            });
                        }
                        else if (taggedWords[i].StartsWith("VB") /* verb */ && App.UserSettings.HighlightVerbs)
                        {
                            ChangeLinePart(this.ValidateStartOffset(line, line.Offset + currentOffset), this.ValidateEndOffset(line, line.Offset + currentOffset + words[i].Length), (VisualLineElement element) =>
                            {
                                element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Verb));
                            });
                        }
                        else if (taggedWords[i].StartsWith("CC") /* conjunction */ && App.UserSettings.HighlightConjunctions)
                        {
                            ChangeLinePart(this.ValidateStartOffset(line, line.Offset + currentOffset), this.ValidateEndOffset(line, line.Offset + currentOffset + words[i].Length), (VisualLineElement element) =>
                            {
                                element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Conjunction));
                            });
                        }

                        currentOffset += words[i].Length;
                    }
                }
            }
        }
    }
}
