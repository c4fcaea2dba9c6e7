// Stand-in for AvalonEdit's default input handler of a TextArea, written for this build from the
// calls in src/ (not the library's code). The editing bindings are kept in collections that the
// callers edit; every change reaches the TextArea's own InputBindings and CommandBindings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>The input handlers a TextArea starts with.</summary>
    public class TextAreaDefaultInputHandler
    {
        internal TextAreaDefaultInputHandler(TextArea textArea)
        {
            // AvalonEdit's default handler also has CaretNavigation and MouseSelection handlers;
            // this stub has only Editing, and the caret keys and mouse are handled in TextArea
            // itself.
            Editing = new TextAreaInputHandler(textArea);
            EditingCommandHandler.AddBindings(Editing);
        }

        /// <summary>Enter, Shift+Enter, Tab, Shift+Tab, Backspace, Delete and the clipboard/undo commands.</summary>
        public TextAreaInputHandler Editing { get; private set; }
    }

    /// <summary>A set of key and command bindings attached to a TextArea.</summary>
    public class TextAreaInputHandler
    {
        readonly ObservableCollection<InputBinding> inputBindings = new ObservableCollection<InputBinding>();
        readonly ObservableCollection<CommandBinding> commandBindings = new ObservableCollection<CommandBinding>();

        public TextAreaInputHandler(TextArea textArea)
        {
            TextArea = textArea;
            // AvalonEdit puts these bindings on the TextArea only while the handler is attached;
            // here each one added or removed reaches the TextArea at once.
            inputBindings.CollectionChanged += (s, e) => Mirror(e, textArea.InputBindings);
            commandBindings.CollectionChanged += (s, e) => Mirror(e, textArea.CommandBindings);
        }

        public TextArea TextArea { get; private set; }

        public ICollection<InputBinding> InputBindings
        {
            get { return inputBindings; }
        }

        public ICollection<CommandBinding> CommandBindings
        {
            get { return commandBindings; }
        }

        static void Mirror(NotifyCollectionChangedEventArgs e, System.Collections.IList target)
        {
            if (e.OldItems != null) {
                foreach (object item in e.OldItems)
                    target.Remove(item);
            }
            if (e.NewItems != null) {
                foreach (object item in e.NewItems)
                    target.Add(item);
            }
        }
    }

    static class EditingCommandHandler
    {
        internal static void AddBindings(TextAreaInputHandler handler)
        {
            TextArea textArea = handler.TextArea;
            // AvalonEdit also indents the new line through the text area's indentation strategy;
            // here only the line break is inserted.
            Key(handler, EditingCommands.EnterParagraphBreak, System.Windows.Input.Key.Return, ModifierKeys.None, () => textArea.ReplaceSelectionWithText(NewLine(textArea.Document)));
            Key(handler, EditingCommands.EnterLineBreak, System.Windows.Input.Key.Return, ModifierKeys.Shift, () => textArea.ReplaceSelectionWithText(NewLine(textArea.Document)));
            Key(handler, EditingCommands.TabForward, System.Windows.Input.Key.Tab, ModifierKeys.None, () => Tab(textArea));
            Key(handler, EditingCommands.TabBackward, System.Windows.Input.Key.Tab, ModifierKeys.Shift, () => Unindent(textArea));
            Key(handler, EditingCommands.Backspace, System.Windows.Input.Key.Back, ModifierKeys.None, () => DeleteCharacter(textArea, false));
            Key(handler, EditingCommands.Delete, System.Windows.Input.Key.Delete, ModifierKeys.None, () => DeleteCharacter(textArea, true));
            Command(handler, ApplicationCommands.Delete, () => DeleteCharacter(textArea, true));
            Command(handler, ApplicationCommands.Undo, () => textArea.Document.UndoStack.Undo());
            Command(handler, ApplicationCommands.Redo, () => textArea.Document.UndoStack.Redo());
            Command(handler, ApplicationCommands.Copy, () => Copy(textArea));
            Command(handler, ApplicationCommands.Cut, () => { if (Copy(textArea)) textArea.ReplaceSelectionWithText(string.Empty); });
            Command(handler, ApplicationCommands.Paste, () => Paste(textArea));
            Command(handler, ApplicationCommands.SelectAll, () => {
                textArea.Selection = Selection.Create(textArea, 0, textArea.Document.TextLength);
                textArea.Caret.Offset = textArea.Document.TextLength;
            });
            Command(handler, AvalonEditCommands.IndentSelection, () => IndentSelection(textArea));
        }

        static void Key(TextAreaInputHandler handler, RoutedUICommand command, Key key, ModifierKeys modifiers, Action action)
        {
            Command(handler, command, action);
            handler.InputBindings.Add(new KeyBinding(command, key, modifiers));
        }

        static void Command(TextAreaInputHandler handler, ICommand command, Action action)
        {
            TextArea textArea = handler.TextArea;
            handler.CommandBindings.Add(new CommandBinding(command,
                (s, e) => { action(); textArea.Caret.BringCaretToView(); e.Handled = true; },
                (s, e) => { e.CanExecute = textArea.Document != null; e.Handled = true; }));
        }

        /// <summary>The delimiter the document already uses, else the system's.</summary>
        internal static string NewLine(TextDocument document)
        {
            // AvalonEdit takes the delimiter of the caret's line or the one before it, not the
            // document's first delimiter as here, so mixed line endings can give a different
            // result.
            DocumentLine line = document.Lines.FirstOrDefault(l => l.DelimiterLength > 0);
            return line != null ? document.GetText(line.EndOffset, line.DelimiterLength) : Environment.NewLine;
        }

        static void DeleteCharacter(TextArea textArea, bool forward)
        {
            if (!textArea.CanEdit)
                return;
            if (!textArea.Selection.IsEmpty) {
                textArea.ReplaceSelectionWithText(string.Empty);
                return;
            }
            TextDocument document = textArea.Document;
            int offset = textArea.Caret.Offset;
            int start, end;
            if (forward) {
                if (offset >= document.TextLength)
                    return;
                DocumentLine line = document.GetLineByOffset(offset);
                start = offset;
                end = offset == line.EndOffset ? offset + line.DelimiterLength : offset + 1;
            }
            else {
                if (offset == 0)
                    return;
                DocumentLine line = document.GetLineByOffset(offset);
                end = offset;
                start = offset == line.Offset ? line.PreviousLine.EndOffset : offset - 1;
            }
            document.Remove(start, end - start);
        }

        static bool Copy(TextArea textArea)
        {
            // AvalonEdit, with its default options, copies or cuts the caret's whole line when
            // nothing is selected; this stub does nothing then.
            if (textArea.Selection.IsEmpty)
                return false;
            Clipboard.SetText(textArea.Selection.GetText());
            return true;
        }

        /// <summary>Pastes the clipboard's text; the DataObject.Pasting handlers see it first.</summary>
        static void Paste(TextArea textArea)
        {
            if (!textArea.CanEdit)
                return;
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject == null)
                return;
            var pasting = new DataObjectPastingEventArgs(dataObject, false, DataFormats.UnicodeText);
            textArea.RaiseEvent(pasting);
            if (pasting.CommandCancelled)
                return;
            string text = pasting.DataObject.GetData(DataFormats.UnicodeText, true) as string;
            if (!string.IsNullOrEmpty(text))
                textArea.ReplaceSelectionWithText(text);
        }

        /// <summary>Indents the selected lines when the selection spans several, else types an indentation.</summary>
        static void Tab(TextArea textArea)
        {
            ISegment segment = textArea.Selection.SurroundingSegment;
            TextDocument document = textArea.Document;
            if (segment != null && document.GetLineByOffset(segment.Offset) != document.GetLineByOffset(segment.EndOffset))
                IndentSelection(textArea);
            else
                textArea.ReplaceSelectionWithText(textArea.Options.IndentationString);
        }

        /// <summary>
        /// AvalonEdit's Shift+Tab removes an indentation from every line of a selection; this stub
        /// changes only the caret's line.
        /// </summary>
        static void Unindent(TextArea textArea)
        {
            if (!textArea.CanEdit)
                return;
            TextDocument document = textArea.Document;
            DocumentLine line = document.GetLineByOffset(textArea.Caret.Offset);
            string text = document.GetText(line);
            int count = 0;
            if (text.StartsWith("\t"))
                count = 1;
            else
                while (count < text.Length && count < textArea.Options.IndentationSize && text[count] == ' ')
                    count++;
            if (count > 0)
                document.Remove(line.Offset, count);
        }

        static void IndentSelection(TextArea textArea)
        {
            if (!textArea.CanEdit)
                return;
            TextDocument document = textArea.Document;
            ISegment segment = textArea.Selection.SurroundingSegment ?? new SimpleSegment(textArea.Caret.Offset, 0);
            int first = document.GetLineByOffset(segment.Offset).LineNumber;
            int last = document.GetLineByOffset(segment.EndOffset).LineNumber;
            // A selection that ends at a line's start leaves that line out.
            if (last > first && document.GetLineByNumber(last).Offset == segment.EndOffset)
                last--;
            document.BeginUpdate();
            try {
                for (int number = first; number <= last; number++)
                    document.Insert(document.GetLineByNumber(number).Offset, textArea.Options.IndentationString);
            }
            finally {
                document.EndUpdate();
            }
        }
    }
}
