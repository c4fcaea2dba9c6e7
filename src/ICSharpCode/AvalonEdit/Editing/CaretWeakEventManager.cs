using ICSharpCode.AvalonEdit.Utils;
using System.Windows;

namespace ICSharpCode.AvalonEdit.Editing {
    /// <summary>
    /// Contains WeakEventManager implementations for the AvalonEditing.
    /// </summary>
    public static class CaretWeakEventManager {

        /// <summary>
        /// Weak event manager for the <see cref="Caret.PositionChanged"/> event.
        /// </summary>
        public sealed class PositionChanged : WeakEventManagerBase<PositionChanged, Caret> {

            /// <summary>
            /// Subscribes DeliverEvent when the first weak listener attaches to the caret.
            /// StopListening removes the same handler, so listeners can still be collected.
            /// </summary>
            protected override void StartListening(Caret source) {
                source.PositionChanged += DeliverEvent;
            }

            protected override void StopListening(Caret source) {
                source.PositionChanged -= DeliverEvent;
            }
        }
    }
}
