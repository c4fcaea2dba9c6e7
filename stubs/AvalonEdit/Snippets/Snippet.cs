// Stand-in for AvalonEdit's snippets, written for this build from the calls in src/ (not the
// library's code). Inserting a snippet puts its elements' text into the document. While it has
// replaceable fields the snippet stays active: the first field is selected, Tab moves to the next
// one, bound elements repeat what is typed in their field, and Enter, Escape, moving the caret
// out of the snippet or an edit that removes the text around a field's start or end ends it; the
// caret then goes to the caret element and InsertionCompleted is raised.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Snippets
{
    /// <summary>A part of a snippet.</summary>
    public abstract class SnippetElement
    {
        public abstract void Insert(InsertionContext context);
    }

    /// <summary>A snippet element made of other elements, inserted in order.</summary>
    public class SnippetContainerElement : SnippetElement
    {
        readonly List<SnippetElement> elements = new List<SnippetElement>();

        public IList<SnippetElement> Elements
        {
            get { return elements; }
        }

        public override void Insert(InsertionContext context)
        {
            foreach (SnippetElement element in elements)
                element.Insert(context);
        }
    }

    /// <summary>A snippet: replaces the selection (or inserts at the caret) with its elements.</summary>
    public class Snippet : SnippetContainerElement
    {
        /// <summary>Raised when the snippet is no longer active (at once when it has no field).</summary>
        public event EventHandler InsertionCompleted;

        public void Insert(TextArea textArea)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            TextDocument document = textArea.Document;
            ISegment selection = textArea.Selection.SurroundingSegment;
            int position = selection != null ? selection.Offset : textArea.Caret.Offset;
            var context = new InsertionContext(textArea, position, selection != null ? document.GetText(selection) : string.Empty);
            context.Deactivated += (sender, e) => {
                if (InsertionCompleted != null)
                    InsertionCompleted(this, EventArgs.Empty);
            };
            document.BeginUpdate();
            try {
                if (selection != null) {
                    textArea.Selection = Selection.Create(textArea, position, position);
                    document.Remove(selection.Offset, selection.Length);
                }
                Insert(context);
                // The fields follow their text from here on, through what the update's end sets off.
                context.RaiseInsertionCompleted();
            }
            finally {
                document.EndUpdate();
            }
        }
    }

    /// <summary>Plain text of a snippet.</summary>
    public class SnippetTextElement : SnippetElement
    {
        public string Text { get; set; }

        public override void Insert(InsertionContext context)
        {
            if (Text != null)
                context.InsertText(Text);
        }
    }

    /// <summary>A field of the snippet: its text is selected for the user to replace.</summary>
    public class SnippetReplaceableTextElement : SnippetTextElement
    {
        public override void Insert(InsertionContext context)
        {
            int start = context.InsertionPosition;
            base.Insert(context);
            context.RegisterActiveElement(this, new ReplaceableActiveElement(context, start, context.InsertionPosition));
        }
    }

    /// <summary>Text that repeats (through ConvertText) what is in its target field.</summary>
    public class SnippetBoundElement : SnippetElement
    {
        public SnippetReplaceableTextElement TargetElement { get; set; }

        public virtual string ConvertText(string input)
        {
            return input;
        }

        public override void Insert(InsertionContext context)
        {
            if (TargetElement == null)
                return;
            int start = context.InsertionPosition;
            context.InsertText(ConvertText(TargetElement.Text ?? string.Empty));
            context.RegisterActiveElement(this, new BoundActiveElement(context, this, start, context.InsertionPosition));
        }
    }

    /// <summary>Where the caret goes when the snippet ends.</summary>
    public class SnippetCaretElement : SnippetElement
    {
        public override void Insert(InsertionContext context)
        {
            int position = context.InsertionPosition;
            context.RegisterActiveElement(this, new CaretActiveElement(context, position));
        }
    }

    /// <summary>The part an inserted element plays while its snippet is active.</summary>
    public interface IActiveElement
    {
        void OnInsertionCompleted();

        void Deactivate();

        bool IsEditable { get; }

        ISegment Segment { get; }
    }

    /// <summary>The state of one insertion of a snippet.</summary>
    public class InsertionContext
    {
        readonly Dictionary<SnippetElement, IActiveElement> elementMap = new Dictionary<SnippetElement, IActiveElement>();
        readonly List<IActiveElement> registeredElements = new List<IActiveElement>();
        TrackedRange snippetRange;
        bool active;

        public InsertionContext(TextArea textArea, int insertionPosition, string selectedText)
        {
            TextArea = textArea;
            Document = textArea.Document;
            StartPosition = insertionPosition;
            InsertionPosition = insertionPosition;
        }

        public TextArea TextArea { get; private set; }

        public TextDocument Document { get; private set; }

        public int StartPosition { get; private set; }

        /// <summary>Where the next element's text goes.</summary>
        public int InsertionPosition { get; set; }

        /// <summary>Raised when the snippet ends.</summary>
        public event EventHandler Deactivated;

        public void InsertText(string text)
        {
            Document.Insert(InsertionPosition, text);
            InsertionPosition += text.Length;
        }

        public void RegisterActiveElement(SnippetElement owner, IActiveElement element)
        {
            elementMap[owner] = element;
            registeredElements.Add(element);
        }

        public IActiveElement GetActiveElement(SnippetElement owner)
        {
            IActiveElement element;
            return elementMap.TryGetValue(owner, out element) ? element : null;
        }

        internal void RaiseInsertionCompleted()
        {
            snippetRange = new TrackedRange(Document, StartPosition, InsertionPosition);
            foreach (IActiveElement element in registeredElements)
                element.OnInsertionCompleted();
            IActiveElement first = registeredElements.FirstOrDefault(e => e.IsEditable);
            if (first == null) {
                Deactivate();
                return;
            }
            active = true;
            Select(first);
            TextArea.PreviewKeyDown += TextArea_PreviewKeyDown;
            TextArea.Caret.PositionChanged += Caret_PositionChanged;
        }

        void Select(IActiveElement element)
        {
            ISegment segment = element.Segment;
            TextArea.Selection = Selection.Create(TextArea, segment.Offset, segment.EndOffset);
            TextArea.Caret.Offset = segment.EndOffset;
        }

        void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Return) {
                e.Handled = true;
                Deactivate();
            }
            else if (e.Key == Key.Tab) {
                e.Handled = true;
                List<IActiveElement> fields = registeredElements.Where(f => f.IsEditable).ToList();
                int caret = TextArea.Caret.Offset;
                int current = fields.FindIndex(f => f.Segment.Offset <= caret && caret <= f.Segment.EndOffset);
                bool backwards = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
                int next = (current + (backwards ? fields.Count - 1 : 1)) % fields.Count;
                Select(fields[next]);
            }
        }

        void Caret_PositionChanged(object sender, EventArgs e)
        {
            int caret = TextArea.Caret.Offset;
            if (caret < snippetRange.Start || caret > snippetRange.End) {
                CaretLeft = true;
                Deactivate();
            }
        }

        /// <summary>True when the snippet ended because the caret left it or a field's text was removed: the caret stays.</summary>
        internal bool CaretLeft { get; set; }

        /// <summary>Ends the snippet; unless the caret left it, the caret goes to the caret element, if any.</summary>
        public void Deactivate()
        {
            if (active) {
                active = false;
                TextArea.PreviewKeyDown -= TextArea_PreviewKeyDown;
                TextArea.Caret.PositionChanged -= Caret_PositionChanged;
            }
            if (snippetRange == null)
                return;
            snippetRange.Detach();
            foreach (IActiveElement element in registeredElements)
                element.Deactivate();
            snippetRange = null;
            if (Deactivated != null)
                Deactivated(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A range that follows the document's edits: text inserted at its start stays outside,
    /// text inserted at its end goes inside; it counts as deleted once a removal took the text on
    /// either side of its start or end. It moves on Changing, so it is up to date when the
    /// caret, moved on Changed, reports its new position.
    /// </summary>
    sealed class TrackedRange : ISegment
    {
        readonly TextDocument document;

        public TrackedRange(TextDocument document, int start, int end)
        {
            this.document = document;
            Start = start;
            End = end;
            document.Changing += OnChanged;
        }

        public int Start { get; private set; }
        public int End { get; private set; }
        public bool IsDeleted { get; private set; }

        void OnChanged(object sender, DocumentChangeEventArgs e)
        {
            int removalEnd = e.Offset + e.RemovalLength;
            IsDeleted |= (e.Offset < Start && Start < removalEnd) || (e.Offset < End && End < removalEnd);
            Start = e.GetNewOffset(Start, AnchorMovementType.BeforeInsertion);
            End = Math.Max(Start, e.GetNewOffset(End, AnchorMovementType.AfterInsertion));
        }

        public void Detach()
        {
            document.Changing -= OnChanged;
        }

        int ISegment.Offset
        {
            get { return Start; }
        }

        int ISegment.Length
        {
            get { return End - Start; }
        }

        int ISegment.EndOffset
        {
            get { return End; }
        }
    }

    sealed class ReplaceableActiveElement : IActiveElement
    {
        readonly InsertionContext context;
        readonly int start, end;
        TrackedRange range;
        string text;

        public ReplaceableActiveElement(InsertionContext context, int start, int end)
        {
            this.context = context;
            this.start = start;
            this.end = end;
        }

        /// <summary>Raised at the end of an update that changed the field's text.</summary>
        public event EventHandler TextChanged;

        public string Text
        {
            get { return text; }
        }

        public void OnInsertionCompleted()
        {
            range = new TrackedRange(context.Document, start, end);
            text = context.Document.GetText(range);
            context.Document.TextChanged += Document_TextChanged;
        }

        void Document_TextChanged(object sender, EventArgs e)
        {
            // As the library's anchors: a field whose text was replaced around it ends the snippet.
            if (range.IsDeleted) {
                context.CaretLeft = true;
                context.Deactivate();
                return;
            }
            string newText = context.Document.GetText(range);
            if (newText != text) {
                text = newText;
                if (TextChanged != null)
                    TextChanged(this, EventArgs.Empty);
            }
        }

        public void Deactivate()
        {
            context.Document.TextChanged -= Document_TextChanged;
            range.Detach();
        }

        public bool IsEditable
        {
            get { return true; }
        }

        public ISegment Segment
        {
            get { return range; }
        }
    }

    sealed class BoundActiveElement : IActiveElement
    {
        readonly InsertionContext context;
        readonly SnippetBoundElement element;
        readonly int start, end;
        TrackedRange range;
        ReplaceableActiveElement target;

        public BoundActiveElement(InsertionContext context, SnippetBoundElement element, int start, int end)
        {
            this.context = context;
            this.element = element;
            this.start = start;
            this.end = end;
        }

        public void OnInsertionCompleted()
        {
            range = new TrackedRange(context.Document, start, end);
            target = context.GetActiveElement(element.TargetElement) as ReplaceableActiveElement;
            if (target != null)
                target.TextChanged += Target_TextChanged;
        }

        void Target_TextChanged(object sender, EventArgs e)
        {
            context.Document.Replace(range.Start, range.End - range.Start, element.ConvertText(target.Text));
        }

        public void Deactivate()
        {
            if (target != null)
                target.TextChanged -= Target_TextChanged;
            range.Detach();
        }

        public bool IsEditable
        {
            get { return false; }
        }

        public ISegment Segment
        {
            get { return range; }
        }
    }

    sealed class CaretActiveElement : IActiveElement
    {
        readonly InsertionContext context;
        readonly int position;
        TrackedRange range;

        public CaretActiveElement(InsertionContext context, int position)
        {
            this.context = context;
            this.position = position;
        }

        public void OnInsertionCompleted()
        {
            range = new TrackedRange(context.Document, position, position);
        }

        public void Deactivate()
        {
            range.Detach();
            if (context.CaretLeft)
                return;
            context.TextArea.Selection = Selection.Create(context.TextArea, range.End, range.End);
            context.TextArea.Caret.Offset = range.End;
        }

        public bool IsEditable
        {
            get { return false; }
        }

        public ISegment Segment
        {
            get { return range; }
        }
    }
}
