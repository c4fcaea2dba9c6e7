/*
 * Fades the markup of Markdown links and images in an AvalonEdit view, so the link text keeps its
 * normal color. The constructor registers the transformer with the text area's view, after which
 * AvalonEdit calls ColorizeLine for lines it renders. For each regex match on a line, two ranges
 * are recolored: the opening bracket (with a preceding '!' for images), and the span from the
 * closing bracket through the closing parenthesis.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace talnelor
{
  internal class ImagesAndLinksColorizingTransformer : DocumentColorizingTransformer
  {
    private TextView textView;
    private TextArea textArea;
    private Regex linkRegex;
    private SolidColorBrush fadedOutBrush;
    private SolidColorBrush darkFadedOutBrush;

    public ImagesAndLinksColorizingTransformer(TextView textView, TextArea area)
    {
      if (textView == null)
      {
        throw new ArgumentNullException("textView");
      }

      if (area == null)
      {
        throw new ArgumentNullException("textArea");
      }

      this.textView = textView;
      this.textArea = area;
      this.textArea.TextView.LineTransformers.Add(this);

      // The link text holds no bracket and the address group is lazy, so each match is one link
      // when a line holds several; link text may be empty, the address may not.
      linkRegex = new Regex(@"\[([^\[\]]*)\]\((.+?)\)", RegexOptions.Compiled);

      // Frozen brushes are read-only, so one instance can be shared by every recolored element.
      fadedOutBrush = new SolidColorBrush(Color.FromArgb(255, 204, 204, 204));
      fadedOutBrush.Freeze();
      darkFadedOutBrush = new SolidColorBrush(Color.FromArgb(255, 122, 122, 120));
      darkFadedOutBrush.Freeze();
    }

    protected override void ColorizeLine(DocumentLine line)
    {
      var sourceText = textArea.Document.GetText(line);
      var matches = linkRegex.Matches(sourceText);

      if (matches.Count > 0)
      {
        foreach (Match match in matches)
        {
          var firstIndex = match.Index;
          var charCount = 1;

          // An image is written as ![text](address), so a '!' just before the match is faded with
          // the bracket; the index check keeps a match at column 0 from reading before the line.
          if (firstIndex > 0 && sourceText[firstIndex-1] == '!')
          {
            firstIndex --;
            charCount ++;
          }

          // Match indices are relative to the line text, so line.Offset turns them into document
          // offsets.
          ChangeLinePart(
            line.Offset + firstIndex,
            line.Offset + firstIndex + charCount,
            (VisualLineElement element) =>
            {
              element.TextRunProperties.SetForegroundBrush(
                App.UserSettings.Theme == "Dark" ? darkFadedOutBrush : fadedOutBrush);
            });

          firstIndex = sourceText.IndexOf("](",  firstIndex);

          if (firstIndex > 0)
          {
            // For "see ![alt](pic.png)": the match starts at 5 with length 14, and "](" is found
            // at 9, so 14 - 9 + 5 = 10 characters, "](pic.png)", are faded.
            charCount = match.Length - firstIndex + match.Index;

            ChangeLinePart(
              line.Offset + firstIndex,
              line.Offset + firstIndex + charCount,
              (VisualLineElement element) =>
              {
                element.TextRunProperties.SetForegroundBrush(
                  App.UserSettings.Theme == "Dark" ? darkFadedOutBrush : fadedOutBrush);
              });
          }
        }
      }
    }
  }
}
