using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Utilities
{
    /// <summary>
    /// Observable collection that can hold back its change notices while a batch of edits runs,
    /// then announces the whole batch as one reset.
    /// </summary>
    public class BulkObservableCollection<T> : ObservableCollection<T>
    {
        private int bulkDepth;
        private bool changedDuringBulk;

        /// <summary>
        /// Runs the edits with notices held back; nested calls announce only when the outermost
        /// one ends, and only if something changed.
        /// </summary>
        public void DoBulk(Action action)
        {
            bulkDepth++;
            try
            {
                action();
            }
            finally
            {
                bulkDepth--;
                if (bulkDepth == 0 && changedDuringBulk)
                {
                    changedDuringBulk = false;
                    base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                    base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        /// <summary>
        /// Adds the items as one batch (one reset notice).
        /// </summary>
        public void AddRange(System.Collections.Generic.IEnumerable<T> items)
        {
            DoBulk(() =>
            {
                foreach (var item in items)
                    Add(item);
            });
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (bulkDepth > 0)
                changedDuringBulk = true;
            else
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (bulkDepth == 0)
                base.OnPropertyChanged(e);
        }
    }
}
