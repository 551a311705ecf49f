// Written for the system info providers: the list of readings their panel binds; no TaltaZa file declared it.
using System;
using System.Collections.ObjectModel;

namespace TaltaZa.WPF
{
    /// <summary>
    /// An observable collection that keeps its items in the order of their key (KeySelector,
    /// compared without case) as they are added; without a key, items go where they are put.
    /// </summary>
    public class HybridSortedObservableCollection<T> : ObservableCollection<T>
    {
        public Func<T, string> KeySelector { get; set; }

        protected override void InsertItem(int index, T item)
        {
            if (KeySelector != null)
            {
                var key = KeySelector(item);
                index = 0;
                while (index < Count && string.Compare(KeySelector(this[index]), key, StringComparison.OrdinalIgnoreCase) <= 0)
                {
                    index++;
                }
            }
            base.InsertItem(index, item);
        }
    }
}
