// Stand-in for AvalonEdit's UndoStack, written for this build from the calls in src/ (not the
// library's code).
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The changes of a TextDocument, one step per outermost update, with undo and redo.
    /// </summary>
    public sealed class UndoStack : INotifyPropertyChanged
    {
        readonly TextDocument document;
        readonly List<List<DocumentChangeEventArgs>> steps = new List<List<DocumentChangeEventArgs>>();
        List<DocumentChangeEventArgs> openStep;
        int position;
        int originalPosition;
        bool applying;

        internal UndoStack(TextDocument document)
        {
            this.document = document;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool CanUndo
        {
            get { return position > 0; }
        }

        public bool CanRedo
        {
            get { return position < steps.Count; }
        }

        /// <summary>True while the text is the one marked by MarkAsOriginalFile.</summary>
        public bool IsOriginalFile
        {
            get { return originalPosition == position; }
        }

        public void MarkAsOriginalFile()
        {
            Notify(() => originalPosition = position);
        }

        public void DiscardOriginalFileMarker()
        {
            Notify(() => originalPosition = -1);
        }

        public void Undo()
        {
            // AvalonEdit's Undo throws InvalidOperationException while an undo group is still
            // open. This stub has no such check, so it also undoes between BeginUpdate and
            // EndUpdate.
            if (!CanUndo)
                return;
            List<DocumentChangeEventArgs> step = steps[position - 1];
            Apply(() => {
                for (int i = step.Count - 1; i >= 0; i--)
                    document.Replace(step[i].Offset, step[i].InsertionLength, step[i].RemovedText);
            }, () => position--);
        }

        public void Redo()
        {
            // As with Undo, this stub never checks for an open undo group, whereas AvalonEdit's
            // Redo throws InvalidOperationException in that case.
            if (!CanRedo)
                return;
            List<DocumentChangeEventArgs> step = steps[position];
            Apply(() => {
                foreach (DocumentChangeEventArgs change in step)
                    document.Replace(change.Offset, change.RemovalLength, change.InsertedText);
            }, () => position++);
        }

        /// <summary>Forgets all steps; the current text counts as the original one.</summary>
        public void ClearAll()
        {
            Notify(() => {
                steps.Clear();
                position = 0;
                originalPosition = 0;
            });
        }

        /// <summary>
        /// Replays a step unrecorded and moves the position before the update ends, so edits that
        /// TextChanged handlers make in answer are recorded as a new step.
        /// </summary>
        void Apply(Action action, Action move)
        {
            applying = true;
            document.BeginUpdate();
            try {
                action();
            }
            finally {
                applying = false;
                Notify(move);
                document.EndUpdate();
            }
        }

        internal void StartGroup()
        {
            if (!applying)
                openStep = new List<DocumentChangeEventArgs>();
        }

        internal void Push(DocumentChangeEventArgs change)
        {
            if (!applying && openStep != null)
                openStep.Add(change);
        }

        internal void EndGroup()
        {
            if (applying || openStep == null)
                return;
            List<DocumentChangeEventArgs> step = openStep;
            openStep = null;
            if (step.Count == 0)
                return;
            Notify(() => {
                steps.RemoveRange(position, steps.Count - position);
                if (originalPosition > position)
                    originalPosition = -1;
                steps.Add(step);
                position++;
            });
        }

        void Notify(Action change)
        {
            bool canUndo = CanUndo, canRedo = CanRedo, isOriginal = IsOriginalFile;
            change();
            if (canUndo != CanUndo)
                OnPropertyChanged("CanUndo");
            if (canRedo != CanRedo)
                OnPropertyChanged("CanRedo");
            if (isOriginal != IsOriginalFile)
                OnPropertyChanged("IsOriginalFile");
        }

        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
