using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace talnelor
{
    /// <summary>
    /// An ObservableCollection that may be changed from worker threads: its change events are
    /// raised on the synchronization context it was created on (the UI thread for bound lists).
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            RaiseOnContext(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            RaiseOnContext(() => base.OnPropertyChanged(e));
        }

        private void RaiseOnContext(Action raise)
        {
            if (synchronizationContext == null || SynchronizationContext.Current == synchronizationContext)
            {
                raise();
            }
            else
            {
                synchronizationContext.Send(state => raise(), null);
            }
        }
    }
}
