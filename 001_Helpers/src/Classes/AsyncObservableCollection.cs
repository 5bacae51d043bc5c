using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Helpers.Classes
{
    /// <summary>
    /// Raises collection and property change events on the SynchronizationContext that was current
    /// when the collection was created. Build it on the UI thread so WPF bindings receive events
    /// there.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// The field initializer runs in the constructor, so it captures the creating thread's
        /// context.
        /// </summary>
        private SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> list)
            : base(list)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Same context means the caller is already where events belong, so the event is raised
            // synchronously.
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                // Execute the PropertyChanged event on the current thread
                RaiseCollectionChanged(e);
            }
            else
            {
                // Raises the PropertyChanged event on the creator thread
                if (_synchronizationContext != null)
                    _synchronizationContext.Post(RaiseCollectionChanged, e);
            }
        }

        private void RaiseCollectionChanged(object param)
        {
            // We are in the creator thread, call the base implementation directly
            try
            {
                base.OnCollectionChanged((NotifyCollectionChangedEventArgs)param);
            }
            catch(Exception)
            {
                //this could trigger an exception IF you clear the observable collection 
                //and right afterwards you add new elements... that's not an exception and it works fine
            }

        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (SynchronizationContext.Current == _synchronizationContext)
            {
                // Execute the PropertyChanged event on the current thread
                RaisePropertyChanged(e);
            }
            else
            {
                // Raises the PropertyChanged event on the creator thread
                if (_synchronizationContext != null)
                    _synchronizationContext.Post(RaisePropertyChanged, e);
            }
        }

        /// <summary>
        /// Unlike collection changes, exceptions from these handlers are not swallowed.
        /// </summary>
        private void RaisePropertyChanged(object param)
        {
            // We are in the creator thread, call the base implementation directly
            base.OnPropertyChanged((PropertyChangedEventArgs)param);
        }
    }
}
