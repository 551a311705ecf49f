using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace TaltaZa.WPF
{
    /// <summary>
    /// The items of a source collection in reverse order (last first), kept in step with the source
    /// as it changes, e.g. to show the top-most items first.
    /// </summary>
    public class ReversedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IEnumerable<T> source;

        public ReversedObservableCollection(ObservableCollection<T> source)
        {
            this.source = source;
            Reload();
            source.CollectionChanged += Source_CollectionChanged;
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Reload();
        }

        private void Reload()
        {
            Items.Clear();
            foreach (var item in source.Reverse())
                Items.Add(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
