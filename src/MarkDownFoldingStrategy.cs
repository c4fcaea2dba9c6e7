using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace talnelor
{
    /// <summary>
    /// Folds the sections of the text: a section runs from the end of its header line to the next
    /// header of the same or a higher level. Also builds the outline of headers the Library shows
    /// for the current file.
    /// </summary>
    public class MarkDownFoldingStrategy
    {
        private const string headerPattern = @"^(#{1,6})[ \t]+(.*?)([ \t]+#+)?[ \t]*$";

        /// <summary>
        /// A header: its level, title, line offset, end of its line, and end of its section.
        /// </summary>
        internal class Section
        {
            public int Level;
            public string Title;
            public int Offset;
            public int LineEnd;
            public int End;
        }

        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            List<Section> sections = FindSections(document.Text);
            List<NewFolding> foldings = new List<NewFolding>();
            foreach (Section section in sections) {
                // The folding ends at the last non-blank character of the section.
                int end = section.End;
                while (end > section.LineEnd && char.IsWhiteSpace(document.GetCharAt(end - 1))) {
                    end--;
                }
                if (end > section.LineEnd) {
                    foldings.Add(new NewFolding(section.LineEnd, end));
                }
            }
            manager.UpdateFoldings(foldings, -1);

            FileItem item = SdApp.GetInstance().FileMngr.CurrentItem;
            if (item != null) {
                UpdateOutline(item, sections);
            }
        }

        /// <summary>
        /// The ATX headers of the text ("# Title" to "###### Title"), outside fenced code blocks,
        /// in text order.
        /// </summary>
        internal static List<Section> FindSections(string text)
        {
            List<Section> sections = new List<Section>();
            bool inCode = false;
            int offset = 0;
            while (offset <= text.Length) {
                int lineEnd = text.IndexOf('\n', offset);
                int next = lineEnd < 0 ? text.Length + 1 : lineEnd + 1;
                if (lineEnd < 0) {
                    lineEnd = text.Length;
                }
                string line = text.Substring(offset, lineEnd - offset).TrimEnd('\r');
                if (line.TrimStart().StartsWith("```") || line.TrimStart().StartsWith("~~~")) {
                    inCode = !inCode;
                }
                else if (!inCode) {
                    Match match = Regex.Match(line, headerPattern);
                    if (match.Success) {
                        sections.Add(new Section { Level = match.Groups[1].Length, Title = match.Groups[2].Value, Offset = offset, LineEnd = offset + line.Length });
                    }
                }
                offset = next;
            }
            for (int i = 0; i < sections.Count; i++) {
                Section following = sections.Skip(i + 1).FirstOrDefault(s => s.Level <= sections[i].Level);
                sections[i].End = following != null ? following.Offset : text.Length;
            }
            return sections;
        }

        /// <summary>
        /// Sets the item's outline: headers nested under the nearest header of a lower level
        /// before them. When the titles are those already shown, only the positions change, so
        /// the Library's tree keeps its state.
        /// </summary>
        private static void UpdateOutline(FileItem item, List<Section> sections)
        {
            List<OutlineItem> outline = new List<OutlineItem>();
            Stack<KeyValuePair<int, OutlineItem>> parents = new Stack<KeyValuePair<int, OutlineItem>>();
            foreach (Section section in sections) {
                OutlineItem outlineItem = new OutlineItem() { Title = section.Title, StartIndex = section.Offset, Length = section.End - section.Offset };
                while (parents.Count > 0 && parents.Peek().Key >= section.Level) {
                    parents.Pop();
                }
                if (parents.Count > 0) {
                    parents.Peek().Value.SubTitles.Add(outlineItem);
                }
                else {
                    outline.Add(outlineItem);
                }
                parents.Push(new KeyValuePair<int, OutlineItem>(section.Level, outlineItem));
            }

            if (SameTitles(item.Outline, outline)) {
                CopyPositions(outline, item.Outline);
            }
            else {
                item.Outline.Clear();
                foreach (OutlineItem outlineItem in outline) {
                    item.Outline.Add(outlineItem);
                }
            }
            item.HasOutline = item.Outline.Count > 0;
        }

        private static bool SameTitles(IList<OutlineItem> shown, IList<OutlineItem> built)
        {
            if (shown.Count != built.Count) {
                return false;
            }
            for (int i = 0; i < shown.Count; i++) {
                if (shown[i].Title != built[i].Title || !SameTitles(shown[i].SubTitles, built[i].SubTitles)) {
                    return false;
                }
            }
            return true;
        }

        private static void CopyPositions(IList<OutlineItem> built, IList<OutlineItem> shown)
        {
            for (int i = 0; i < shown.Count; i++) {
                shown[i].StartIndex = built[i].StartIndex;
                shown[i].Length = built[i].Length;
                CopyPositions(built[i].SubTitles, shown[i].SubTitles);
            }
        }
    }
}
