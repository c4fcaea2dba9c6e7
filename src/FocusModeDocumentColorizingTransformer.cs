/*
 * Greys out all text outside a focused region around Offset, a document position supplied by the
 * caller. FocusLevel decides the region: Paragraph keeps the whole line holding Offset, and
 * Sentence narrows it to the sentence there. For each line the editor colorizes, ColorizeLine
 * recomputes the region's start and end from Offset and caches them in LastStartOffset and
 * LastEndOffset. It then dims every other line completely and dims the focused line outside the
 * region. IsOffsetFadedOut answers from those cached bounds, so it reflects the last colorized
 * line. Changing Offset or FocusLevel forces a full redraw so the dimming follows.
 */
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Windows.Media;

namespace talnelor
{
    public class FocusModeDocumentColorizingTransformer : DocumentColorizingTransformer
    {
        public bool DarkMode { get; set; }
        /// <summary>
        /// The position the focus centres on; it is 0 until set.
        /// </summary>
        private int offset;
        private TextView textView;
        private TextArea textArea;
        private FocusModeLevel focusLevel;
        /// <summary>
        /// These bounds are cached by StartOffset and EndOffset. IsOffsetFadedOut treats the start
        /// as inclusive and the end as exclusive.
        /// </summary>
        private int lastStartOffset;
        private int lastEndOffset;

        public int Offset
        {
            get
            {
                return this.offset;
            }
            set
            {
                if (offset != value)
                {
                    this.offset = value;
                    Invalidate();
                }
            }
        }

        public int LastStartOffset
        {
            get
            {
                return lastStartOffset;
            }
        }

        public int LastEndOffset
        {
            get
            {
                return lastEndOffset;
            }
        }

        public FocusModeLevel FocusLevel
        {
            get
            {
                return this.focusLevel;
            }
            set
            {
                // Unlike Offset, every assignment redraws, even when the value is unchanged.
                this.focusLevel = value;
                Invalidate();
            }
        }

        public FocusModeDocumentColorizingTransformer(TextView textView, TextArea area)
        {
            if (textView == null)
                throw new ArgumentNullException("textView");
            if (area == null)
                throw new ArgumentNullException("textArea");
            this.textView = textView;
            this.textArea = area;
            this.offset = 0;
        }

        public void Invalidate()
        {
            this.textView.Redraw();
        }

        /// <summary>
        /// The separators are the period, question mark, exclamation mark, ideographic full stop
        /// and newline. The sentence scans also require a space right after the separator.
        /// </summary>
        private bool isSentenceSeparatorChar(char c)
        {
            switch (c)
            {
                case '.':
                case '?':
                case '!':
                case '。':
                case '\n':
                    return true;
            }
            return false;
        }

        public bool IsOffsetFadedOut(int offset)
        {
            if (focusLevel == FocusModeLevel.Off)
            {
                return false;
            }

            // An offset stays bright when lastStartOffset <= offset < lastEndOffset. For example,
            // with bounds 10 and 25, offsets 9 and 25 fade while 10 and 24 do not.
            if (offset < this.lastStartOffset || offset >= this.lastEndOffset)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when off is exactly where its line's text ends, before any line break.
        /// </summary>
        private bool isEndOfDocLine(int off)
        {
            if (textView.Document.GetLineByOffset(off).EndOffset == off)
            {
                return true;
            }
            return false;
        }
        private int StartOffset()
        {
            this.lastStartOffset = this.StartOffsetInternal();
            return this.lastStartOffset;
        }

        private int StartOffsetInternal()
        {
            // Looks one character before Offset, so a position just after a line's last character
            // still belongs to that line. At Offset 0 the search stays at 0.
            int searchOffset = Math.Max(0, offset - 1);
            var startLine = textView.Document.GetLineByOffset(searchOffset);
            if (startLine == null)
            {
                return 0;
            }
            // When Offset begins a new line, searchOffset lands on the previous line's break, so
            // the line holding Offset is used instead. For example, in "ab\ncd" with Offset 3,
            // line one ends at 2 and the line at 3 is taken.
            if (startLine.EndOffset < offset)
            {
                startLine = textView.Document.GetLineByOffset(Math.Max(0, offset));
            }
            if (startLine == null)
            {
                return 0;
            }
            int startLineOffset = startLine.Offset;

            // When searchOffset is at or past the text end, as in an empty document, there is no
            // character to inspect, so the line start is used.
            if (searchOffset >= textView.Document.TextLength)
            {
                return startLineOffset;
            }
            if (this.focusLevel == FocusModeLevel.Paragraph)
            {
                return startLineOffset;
            }
            if (this.focusLevel == FocusModeLevel.Sentence)
            {
                // Scans backward to the line start for a separator followed by a space, and
                // returns that space's position. For example, in "Hi. Yo" with Offset 6, the scan
                // starts at 5, finds '.' at 2 with a space at 3, and the start becomes 3. The i <
                // searchOffset test ignores a separator sitting at searchOffset itself.
                int i = searchOffset;
                while (i >= startLineOffset)
                {
                    if (isSentenceSeparatorChar(textView.Document.GetCharAt(i)) && i < searchOffset && textView.Document.GetCharAt(i + 1) == ' ')
                    {
                        return i + 1;
                    }
                    i--;
                }
            }
            return startLineOffset;
        }

        private int EndOffset()
        {
            this.lastEndOffset = this.EndOffsetInternal();
            return this.lastEndOffset;
        }

        private int EndOffsetInternal()
        {
            int searchOffset = Math.Max(0, offset - 1);
            var endLine = textView.Document.GetLineByOffset(offset);

            if (endLine == null)
            {
                return 0;
            }
            if (endLine.EndOffset < offset)
            {
                endLine = textView.Document.GetLineByOffset(Math.Max(0, offset));
            }
            if (endLine == null)
            {
                return 0;
            }
            // The line's text ends here, before its break; this is the default end of the region.
            int endLineOffset = endLine.EndOffset;

            // Near the document end (Offset at or beyond TextLength - 1), the line end is used
            // without scanning.
            if (offset >= textView.Document.TextLength - 1)
            {
                return endLineOffset;
            }
            if (this.focusLevel == FocusModeLevel.Paragraph)
            {
                return endLineOffset;
            }
            if (this.focusLevel == FocusModeLevel.Sentence)
            {
                // Scans forward from one before Offset, but never before the line start, for a
                // separator followed by a space. The exclusive end is that space. For example, in
                // "Hi. Yo" with Offset 1, '.' at 2 and the space at 3 give an end of 3, so "Hi."
                // stays bright.
                int i = Math.Max(offset - 1, endLine.Offset);
                while (i < endLineOffset)
                {
                    if (isSentenceSeparatorChar(textView.Document.GetCharAt(i)) && i < endLineOffset - 1 && textView.Document.GetCharAt(i + 1) == ' ')
                    {
                        return i + 1;
                    }
                    i++;
                }
            }
            return endLineOffset;
        }

        protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine line)
        {
            if (this.focusLevel == FocusModeLevel.Off)
            {
                return;
            }
            // Empty lines have nothing to dim. Skipping them also leaves the cached bounds
            // unchanged.
            if (line.Length == 0)
            {
                return;
            }
            SolidColorBrush textBrush;
            if (DarkMode)
            {
                textBrush = Brushes.DimGray;
            }
            else
            {
                textBrush = Brushes.DarkGray;
            }
            // Both bounds are recomputed from Offset for each colorized line. They stay the same
            // across lines until Offset, FocusLevel or the text changes.
            int startOff = this.StartOffset();
            int endOff = this.EndOffset();
            // The focused region lies on a single line, so a start outside this line means the
            // whole line is dimmed.
            if (startOff > line.EndOffset || startOff < line.Offset)
            {
                ChangeLinePart(line.Offset, line.EndOffset,
                    (element) =>
                    {
                        element.TextRunProperties.SetForegroundBrush(textBrush);
                    });
            }

            // On the focused line, the text before startOff and after endOff is dimmed, each part
            // clamped to the line. For example, in "Hi. Yo" with bounds 3 and 6, "Hi." is dimmed
            // and the part after 6 is empty.
            if (startOff < line.EndOffset && endOff > line.Offset)
            {
                ChangeLinePart(line.Offset, Math.Max(line.Offset, Math.Min(line.EndOffset, startOff)),
                    (element) =>
                    {
                        element.TextRunProperties.SetForegroundBrush(textBrush);
                    });
                ChangeLinePart(Math.Min(Math.Max(line.Offset, endOff), line.EndOffset), line.EndOffset,
                    (element) =>
                    {
                        element.TextRunProperties.SetForegroundBrush(textBrush);
                    });
            }
        }
    }
}
