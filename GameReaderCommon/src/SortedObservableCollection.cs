using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GameReaderCommon
{
    /// <summary>
    /// Observable collection that keeps its items in their natural order (IComparable): an added
    /// item is inserted at its sorted place.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            var comparer = Comparer<T>.Default;
            int position = 0;
            while (position < Count && comparer.Compare(this[position], item) <= 0)
            {
                position++;
            }
            base.InsertItem(position, item);
        }
    }
}
