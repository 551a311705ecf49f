using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GameReaderCommon
{
    /// <summary>
    /// Observable collection that keeps its items in order (IComparable, or the comparer given):
    /// an added item is inserted at its sorted place.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IComparer<T> comparer;

        public SortedObservableCollection() : this(Comparer<T>.Default)
        {
        }

        public SortedObservableCollection(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

        protected override void InsertItem(int index, T item)
        {
            int position = 0;
            while (position < Count && comparer.Compare(this[position], item) <= 0)
            {
                position++;
            }
            base.InsertItem(position, item);
        }
    }
}
