// Stand-in for MahApps.Metro's Dispatcher `Invoke` extension, written for this build: runs the
// action on the object's dispatcher thread.
using System;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
{
    public static class DispatcherObjectExtensions
    {
        public static void Invoke(this DispatcherObject dispatcherObject, Action invokeAction)
        {
            if (dispatcherObject.Dispatcher.CheckAccess())
                invokeAction();
            else
                dispatcherObject.Dispatcher.Invoke(invokeAction);
        }
    }
}
