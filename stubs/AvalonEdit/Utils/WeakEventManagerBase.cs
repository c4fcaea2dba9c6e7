// Stand-in for AvalonEdit's WeakEventManagerBase, written for this build from the calls in src/
// (not the library's code).
using System.Windows;

namespace ICSharpCode.AvalonEdit.Utils
{
    /// <summary>
    /// A WeakEventManager for one event of TEventSource; subclasses hook and unhook DeliverEvent.
    /// </summary>
    public abstract class WeakEventManagerBase<TManager, TEventSource> : WeakEventManager
        where TManager : WeakEventManagerBase<TManager, TEventSource>, new()
        where TEventSource : class
    {
        protected sealed override void StartListening(object source)
        {
            StartListening((TEventSource)source);
        }

        protected sealed override void StopListening(object source)
        {
            StopListening((TEventSource)source);
        }

        protected abstract void StartListening(TEventSource source);

        protected abstract void StopListening(TEventSource source);
    }
}
