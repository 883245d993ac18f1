// Stand-in for the Telerik WPF controls: RadObservableCollection, an ObservableCollection whose notifications
// can be suspended and are then replaced by one Reset.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telerik.Windows.Data
{
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suspended;

        public RadObservableCollection() { }

        public RadObservableCollection(IEnumerable<T> collection) : base(collection) { }

        public void AddRange(IEnumerable<T> items)
        {
            bool wasSuspended = _suspended;
            _suspended = true;
            foreach (T item in items)
                Add(item);
            if (!wasSuspended)
                ResumeNotifications();
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            bool wasSuspended = _suspended;
            _suspended = true;
            foreach (T item in new List<T>(items))
                Remove(item);
            if (!wasSuspended)
                ResumeNotifications();
        }

        public void SuspendNotifications()
        {
            _suspended = true;
        }

        public void ResumeNotifications()
        {
            _suspended = false;
            Reset();
        }

        /// <summary>Tells the listeners that the whole collection changed.</summary>
        public void Reset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suspended)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_suspended)
                base.OnPropertyChanged(e);
        }
    }
}
