using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace TomUtils
{
    /// <summary>
    /// An ObservableCollection that may be changed from a worker thread: each change notification
    /// is raised on the UI thread, and the changing thread waits until it has been handled.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.Invoke(new Action(() => base.OnCollectionChanged(e)));
            else
                base.OnCollectionChanged(e);
        }
    }
}
