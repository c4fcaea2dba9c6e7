/*
 * Colors one editor line at a time, serving as an AvalonEdit line transformer that registers
 * itself with the text view when constructed. For each line it can color words by part of speech
 * and mark style-check findings. For part-of-speech coloring, the line is preprocessed, split into
 * sentences, tokenized and tagged by the NLP manager, and each token is mapped back to a raw line
 * position. Every candidate position is then filtered against the Markdown AST (code and math),
 * the focus-mode transformer (faded text), HTML tags and '#' tags. Style-check ranges come
 * straight from the raw line text, pass the same filter, and are dimmed and struck through.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using Markdig.Extensions.AutoIdentifiers;
using Markdig.Extensions.Mathematics;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using talnelor.StyleCheck;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace talnelor
{
    /// <summary>
    /// Both passes write through ChangeLinePart, so all offsets handed to it are document offsets
    /// clamped to the current line.
    /// </summary>
    class SyntaxAndStyleColorizingTransformer : DocumentColorizingTransformer
    {
        TextView textView;
        TextArea textArea;

        NlpManager nlpManager;
        /// <summary>
        /// Markdown syntax tree of the whole document, searched by document offset to find code and
        /// math spans; when it is null, no offset counts as code or math.
        /// </summary>
        Ast ast;

        /// <summary>
        /// Queried per offset so that text the focus mode fades out keeps its faded look instead of
        /// being recolored.
        /// </summary>
        FocusModeDocumentColorizingTransformer focusTransformer;

        /// <summary>
        /// Matches opening or closing tags of the listed element names, with optional attributes up
        /// to the first '&gt;', plus HTML comments. Any other tag name, such as &lt;foo&gt;, does
        /// not match.
        /// </summary>
        Regex htmlTagsRegex;

        /// <summary>
        /// Rewrites the line before NLP; its TranslateOffset maps a position in the rewritten text
        /// back to the raw line.
        /// </summary>
        SyntaxControlPreProcessor preProcessor;
        StyleCheckManager styleCheckManager;

        public SyntaxAndStyleColorizingTransformer(TextView textView, TextArea area, NlpManager manager, Ast ast, FocusModeDocumentColorizingTransformer focusTransformer, StyleCheckManager styleManager)
        {
            if (textView == null)
                throw new ArgumentNullException("textView");
            if (area == null)
                throw new ArgumentNullException("textArea");

            nlpManager = manager;
            styleCheckManager = styleManager;
            this.textView = textView;
            this.textArea = area;
            this.ast = ast;
            this.focusTransformer = focusTransformer;
            // Adding itself to LineTransformers is what makes AvalonEdit call ColorizeLine for
            // each visible line.
            textArea.TextView.LineTransformers.Add(this);

            htmlTagsRegex = new Regex(@"<(/?(a|iframe|img|input|b|strong|i|em|span|mark|sub|sup|code|s|del|br|hr|p|h[1-6]|pre|ul|li|figure|figcaption|dt|dd|dl|blockquote|table|th|tr|td|col|colgroup|div|nav|dialog|base|address|section|article|aside|kbd|details|summary)(?:\s+?.*?)?|!--.*?--)>", RegexOptions.Compiled);

            preProcessor = new SyntaxControlPreProcessor();
        }

        /// <summary>
        /// Read from application resources on every call, so the brush in the resource dictionary
        /// at colorization time is the one used.
        /// </summary>
        SolidColorBrush StyleCheckDimmedBrush()
        {
            return (SolidColorBrush)Application.Current.Resources["styleCheckDimmedBrush"];
        }

        /// <summary>
        /// Returns null for any part of speech without a brush key.
        /// </summary>
        SolidColorBrush GetBrush(PartOfSpeech part)
        {
            ResourceDictionary resources = Application.Current.Resources;
            switch (part)
            {
                case PartOfSpeech.Noun:
                    return (SolidColorBrush)resources["nounsBrush"];
                case PartOfSpeech.Verb:
                    return (SolidColorBrush)resources["verbsBrush"];
                case PartOfSpeech.Conjunction:
                    return (SolidColorBrush)resources["conjunctionsBrush"];
                case PartOfSpeech.Adjective:
                    return (SolidColorBrush)resources["adjectivesBrush"];
                case PartOfSpeech.Adverb:
                    return (SolidColorBrush)resources["adverbsBrush"];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Takes a document offset. Example: for the line "`x` y" at document offset 0, token x
        /// sits at 1 and is tested at 0, the backtick, which lies in the CodeInline span 0..3, so
        /// it returns true.
        /// </summary>
        bool IsOffsetInCodeOrMath(int offset)
        {
            // The check tests the character just before the offset, so for a token start inside
            // inline code or math it tests the opening backtick or dollar sign.
            offset--;

            if (ast == null || ast.Document == null)
                return false;

            // If we're before the start of the contentblock, we haven't found fitting block
            foreach (var descendant in ast?.Document?.Descendants())
            {
                if (descendant == null || descendant.Span == null)
                    continue;

                // Nodes that end at or before the offset are skipped. The first node still running
                // past the offset that starts after it ends the search, since later descendants
                // are not examined.
                if (descendant.Span.Start + descendant.Span.Length > offset)
                {
                    if (descendant.Span.Start > offset)
                        break;

                    if (descendant is CodeBlock || descendant is CodeInline || descendant is MathInline || descendant is MathBlock)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Takes an offset relative to the line and rescans the whole line on each call. Example:
        /// in "&lt;b&gt;bold&lt;/b&gt;", offset 1 falls in the match 0..3, but offset 3 ("bold")
        /// does not.
        /// </summary>
        bool IsOffsetInHtmlTag(int offset, string text)
        {
            foreach (Match match in htmlTagsRegex.Matches(text))
            {
                if (match.Index <= offset && match.Index + match.Length > offset)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The base offset is the line's document offset, used for the AST and focus checks; the
        /// internal offset is line-relative, used for the HTML and '#' checks on the raw text.
        /// </summary>
        bool ShouldColorizeOffset(int baseOffset, int internalOffset, string text)
        {
            int offset = baseOffset + internalOffset;

            bool isOffsetInCodeOrMath = IsOffsetInCodeOrMath(offset);
            bool isFadedOut = focusTransformer.IsOffsetFadedOut(offset);
            bool isOffsetInHtmlTag = IsOffsetInHtmlTag(internalOffset, text);
            bool isOffsetInTag = IsOffsetInTag(internalOffset, text);

            return !isOffsetInCodeOrMath && !isFadedOut && !isOffsetInHtmlTag && !isOffsetInTag;
        }

        /// <summary>
        /// Checks wether the offset in the given text is part of a tag (a word that starts with '#')
        /// </summary>
        bool IsOffsetInTag(int offset, string text)
        {
            // Only the character right before the offset is checked, so a position at 0 is never a
            // tag.
            if (offset > 0 && text[offset - 1] == '#')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clamping keeps a range inside the line. Example: for a line at 100 with EndOffset 120, a
        /// token ending at 123 is cut to 120.
        /// </summary>
        int ValidateStartOffset(DocumentLine line, int offset)
        {
            return Math.Max(line.Offset, offset);
        }

        int ValidateEndOffset(DocumentLine line, int offset)
        {
            return Math.Min(line.EndOffset, offset);
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            // Part-of-speech coloring needs both highlighting and syntax control; style checking
            // needs only its own setting. The method exits when neither is active.
            if ((!App.UserSettings.IsHighlightingOn() || !App.UserSettings.UseSyntaxControl) && !App.UserSettings.UseStyleCheck)
                return;

            if (line == null || textArea == null || textArea.Document == null || nlpManager == null)
                return;

            string text = textArea.Document.GetText(line.Offset, line.Length);

            string parsedText = preProcessor.Parse(text);

            // Content-block lines get neither part-of-speech coloring nor style marks.
            if (MarkDownConverter.IsContentBlockLine(text))
                return;

            if (App.UserSettings.IsHighlightingOn() && App.UserSettings.UseSyntaxControl)
            {
                string[] sentences = nlpManager.SplitSentences(parsedText);

                int internalOffset = 0;
                int actualOffset = 0;

                foreach (string sentence in sentences)
                {
                    if (string.IsNullOrEmpty(sentence))
                        continue;

                    // A table-of-contents placeholder is not prose and is not tagged.
                    if (sentence == "{{TOC}}")
                        continue;

                    string[] tokens = nlpManager.TokenizeSentence(sentence);
                    string[] posTags = nlpManager.PosTagTokens(tokens);

                    // Tokens and tags are parallel arrays, so tag i belongs to token i.
                    for (int i = 0; i < posTags.Length; i++)
                    {
                        // Searching from the end of the previous match makes repeated words map to
                        // successive occurrences. In "the cat saw the dog", the second "the" is
                        // found at 12, not 0.
                        actualOffset = parsedText.IndexOf(tokens[i], actualOffset);

                        internalOffset = preProcessor.TranslateOffset(actualOffset);
                        actualOffset += tokens[i].Length; // Make sure the counter is increased, so Offsets are different 

                        if (ShouldColorizeOffset(line.Offset, internalOffset, text))
                        {
                            // Tokens starting with '#' and the blockquote marker '>' are never
                            // colored.
                            if (!tokens[i].StartsWith("#") && tokens[i] != ">")
                            {
                                // Prefix matching covers the tag variants, so NNS or NNP count as
                                // nouns and VBD or VBZ as verbs. The first matching branch wins,
                                // and a tag matched by none stays uncolored.
                                if (posTags[i].StartsWith("NN") && App.UserSettings.HighlightNouns)
                                {
                                    ChangeLinePart(ValidateStartOffset(line, line.Offset + internalOffset), ValidateEndOffset(line, line.Offset + internalOffset + tokens[i].Length), (VisualLineElement element) =>
                                    {
                                        element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Noun));
                                    });
                                }
                                else if (posTags[i].StartsWith("JJ") && App.UserSettings.HighlightAdjectives)
                                {
                                    ChangeLinePart(ValidateStartOffset(line, line.Offset + internalOffset), ValidateEndOffset(line, line.Offset + internalOffset + tokens[i].Length), (VisualLineElement element) =>
                                    {
                                        element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Adjective));
                                    });
                                }
                                else if (posTags[i].StartsWith("RB") && App.UserSettings.HighlightAdverbs)
                                {
                                    ChangeLinePart(ValidateStartOffset(line, line.Offset + internalOffset), ValidateEndOffset(line, line.Offset + internalOffset + tokens[i].Length), (VisualLineElement element) =>
                                    {
                                        element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Adverb));
                                    });
                                }
                                else if (posTags[i].StartsWith("VB") && App.UserSettings.HighlightVerbs)
                                {
                                    ChangeLinePart(ValidateStartOffset(line, line.Offset + internalOffset), ValidateEndOffset(line, line.Offset + internalOffset + tokens[i].Length), (VisualLineElement element) =>
                                    {
                                        element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Verb));
                                    });
                                }
                                else if (posTags[i].StartsWith("CC") && App.UserSettings.HighlightConjunctions)
                                {
                                    ChangeLinePart(ValidateStartOffset(line, line.Offset + internalOffset), ValidateEndOffset(line, line.Offset + internalOffset + tokens[i].Length), (VisualLineElement element) =>
                                    {
                                        element.TextRunProperties.SetForegroundBrush(GetBrush(PartOfSpeech.Conjunction));
                                    });
                                }

                                internalOffset += tokens[i].Length;
                            }
                        }
                    }
                }
            }

            if (App.UserSettings.UseStyleCheck)
            {
                // Runs on the raw line, not the preprocessed text, so the range bounds are
                // line-relative and need no offset translation.
                var results = styleCheckManager.StyleCheck(text);

                foreach (var range in results)
                {
                    // Only a range's start is filtered, so a range that begins in plain text is
                    // marked even if it runs into code or a tag.
                    if (ShouldColorizeOffset(line.Offset, range.Minimum, text))
                    {
                        ChangeLinePart(ValidateStartOffset(line, line.Offset + range.Minimum), ValidateEndOffset(line, line.Offset + range.Maximum), (VisualLineElement element) =>
                        {
                            // Dimmed color plus strikethrough marks text the style check flags.
                            element.TextRunProperties.SetForegroundBrush(StyleCheckDimmedBrush());
                            element.TextRunProperties.SetTextDecorations(TextDecorations.Strikethrough);
                        });
                    }
                }
            }
        }
    }
}
