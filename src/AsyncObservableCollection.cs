using System.Collections.Generic;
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

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> list) : base(list)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (synchronizationContext == null || SynchronizationContext.Current == synchronizationContext)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                synchronizationContext.Send(state => base.OnCollectionChanged(e), null);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (synchronizationContext == null || SynchronizationContext.Current == synchronizationContext)
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                synchronizationContext.Send(state => base.OnPropertyChanged(e), null);
            }
        }
    }
}
