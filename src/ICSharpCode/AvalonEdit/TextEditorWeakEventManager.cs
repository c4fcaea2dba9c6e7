using ICSharpCode.AvalonEdit.Utils;
using System.Windows;

namespace ICSharpCode.AvalonEdit {
    /// <summary>
    /// Contains WeakEventManager implementations for the AvalonEdit.
    /// </summary>
    public static class TextEditorWeakEventManager {

        /// <summary>
        /// Weak event manager for the <see cref="ITextEditorComponent.DocumentChanged"/> event.
        /// </summary>
        public sealed class DocumentChanged : WeakEventManagerBase<DocumentChanged, ITextEditorComponent> {

            /// <summary>
            /// Subscribes DeliverEvent when the first weak listener attaches to source.
            /// StopListening removes the same handler, so source stops referencing the manager.
            /// </summary>
            protected override void StartListening(ITextEditorComponent source) {
                source.DocumentChanged += DeliverEvent;
            }

            protected override void StopListening(ITextEditorComponent source) {
                source.DocumentChanged -= DeliverEvent;
            }
        }

        /// <summary>
        /// Weak event manager for the <see cref="ITextEditorComponent.OptionChanged"/> event.
        /// </summary>
        public sealed class OptionChanged : WeakEventManagerBase<OptionChanged, ITextEditorComponent> {

            /// <summary>
            /// Same pattern as DocumentChanged, for OptionChanged.
            /// </summary>
            protected override void StartListening(ITextEditorComponent source) {
                source.OptionChanged += DeliverEvent;
            }

            protected override void StopListening(ITextEditorComponent source) {
                source.OptionChanged -= DeliverEvent;
            }
        }
    }
}
