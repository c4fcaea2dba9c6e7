// Stand-in for AvalonEdit's folding, written for this build from the calls in src/ (not the
// library's code). The foldings follow the document's edits; a folded section joins its lines
// into one visual line of the TextView.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>The foldings of one document.</summary>
    public class FoldingManager
    {
        readonly TextSegmentCollection<FoldingSection> foldings;
        readonly List<TextView> textViews = new List<TextView>();

        public FoldingManager(TextDocument document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            foldings = new TextSegmentCollection<FoldingSection>(document);
        }

        /// <summary>Creates a manager for the text area's document and shows its foldings there.</summary>
        public static FoldingManager Install(TextArea textArea)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            var manager = new FoldingManager(textArea.Document);
            manager.textViews.Add(textArea.TextView);
            textArea.TextView.FoldingManagers.Add(manager);
            return manager;
        }

        internal void Redraw()
        {
            foreach (TextView textView in textViews)
                textView.Redraw();
        }

        /// <summary>All foldings, by start offset.</summary>
        public IEnumerable<FoldingSection> AllFoldings
        {
            get { return foldings; }
        }

        /// <summary>The foldings with StartOffset &lt;= offset &lt;= EndOffset.</summary>
        public ReadOnlyCollection<FoldingSection> GetFoldingsContaining(int offset)
        {
            return foldings.FindSegmentsContaining(offset);
        }

        /// <summary>The first folding that starts at or after startOffset, or null.</summary>
        public FoldingSection GetNextFolding(int startOffset)
        {
            return foldings.FindFirstSegmentWithStartAfter(startOffset);
        }

        /// <summary>True when a folded section holds offset (both ends included).</summary>
        public bool IsOffsetFolded(int offset)
        {
            return foldings.Any(f => f.IsFolded && f.StartOffset <= offset && offset <= f.EndOffset);
        }

        /// <summary>
        /// Replaces the foldings by newFoldings. A folding with the same start and end as an old
        /// one keeps the old one's folded state; a new one starts unfolded. Old
        /// foldings that start at or after firstErrorOffset (when it is not -1) are kept.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            if (firstErrorOffset < 0)
                firstErrorOffset = int.MaxValue;
            var oldFoldings = foldings.ToList();
            var kept = new HashSet<FoldingSection>();
            foreach (NewFolding newFolding in newFoldings) {
                FoldingSection section = oldFoldings.FirstOrDefault(f => !kept.Contains(f) && f.StartOffset == newFolding.StartOffset && f.EndOffset == newFolding.EndOffset);
                if (section == null) {
                    section = new FoldingSection(this, newFolding.StartOffset, newFolding.EndOffset);
                    foldings.Add(section);
                }
                kept.Add(section);
            }
            foreach (FoldingSection old in oldFoldings) {
                if (!kept.Contains(old) && old.StartOffset < firstErrorOffset)
                    foldings.Remove(old);
            }
            Redraw();
        }
    }

    /// <summary>A range of the document that can be folded.</summary>
    public sealed class FoldingSection : TextSegment
    {
        readonly FoldingManager manager;
        bool isFolded;

        internal FoldingSection(FoldingManager manager, int startOffset, int endOffset)
        {
            this.manager = manager;
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        /// <summary>Folded sections show only their first line, ended by the title.</summary>
        public bool IsFolded
        {
            get { return isFolded; }
            set {
                if (isFolded != value) {
                    isFolded = value;
                    manager.Redraw();
                }
            }
        }
    }

    /// <summary>A folding computed by a folding strategy, for FoldingManager.UpdateFoldings.</summary>
    public class NewFolding
    {
        public NewFolding(int start, int end)
        {
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
    }
}
