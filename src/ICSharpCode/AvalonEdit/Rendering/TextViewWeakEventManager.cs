using ICSharpCode.AvalonEdit.Utils;
using System.Windows;

namespace ICSharpCode.AvalonEdit.Rendering {
    /// <summary>
    /// Contains WeakEventManager implementations for the TextViewRendering.
    /// </summary>
    public static class TextViewWeakEventManager {

        /// <summary>
        /// Weak event manager for the <see cref="TextView.DocumentChanged"/> event.
        /// </summary>
        public sealed class DocumentChanged : WeakEventManagerBase<DocumentChanged, TextView> {

            /// <summary>
            /// Subscribes DeliverEvent when the first weak listener attaches to source.
            /// StopListening removes the same handler, so the view stops referencing the manager.
            /// </summary>
            protected override void StartListening(TextView source) {
                source.DocumentChanged += DeliverEvent;
            }

            protected override void StopListening(TextView source) {
                source.DocumentChanged -= DeliverEvent;
            }
        }

        /// <summary>
        /// Weak event manager for the <see cref="TextView.VisualLinesChanged"/> event.
        /// </summary>
        public sealed class VisualLinesChanged : WeakEventManagerBase<VisualLinesChanged, TextView> {

            /// <summary>
            /// Same pattern as DocumentChanged, for VisualLinesChanged.
            /// </summary>
            protected override void StartListening(TextView source) {
                source.VisualLinesChanged += DeliverEvent;
            }

            protected override void StopListening(TextView source) {
                source.VisualLinesChanged -= DeliverEvent;
            }
        }

        /// <summary>
        /// Weak event manager for the <see cref="TextView.ScrollOffsetChanged"/> event.
        /// </summary>
        public sealed class ScrollOffsetChanged : WeakEventManagerBase<ScrollOffsetChanged, TextView> {

            /// <summary>
            /// Same pattern as DocumentChanged, for ScrollOffsetChanged.
            /// </summary>
            protected override void StartListening(TextView source) {
                source.ScrollOffsetChanged += DeliverEvent;
            }

            protected override void StopListening(TextView source) {
                source.ScrollOffsetChanged -= DeliverEvent;
            }
        }
    }
}
