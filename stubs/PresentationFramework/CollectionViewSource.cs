// Run-time stand-in (tests under Mono) for PresentationFramework's CollectionViewSource: the filtered
// views that the control remapper's mappings build over their collections, and the default view over a
// collection (GetDefaultView, a new one at each call; the mapping picker's triggers). The view lists the source
// items that pass its Filter, read afresh at each enumeration; it keeps no current item and no sorting.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace System.Windows.Data
{
    public class CollectionViewSource
    {
        private readonly FilteredView view = new FilteredView();

        public object Source
        {
            get => view.SourceCollection;
            set => view.Source = value as IEnumerable;
        }

        public ICollectionView View => view;

        public static ICollectionView GetDefaultView(object source) => new FilteredView { Source = source as IEnumerable };

        public bool IsLiveFilteringRequested { get; set; }

        public ObservableCollection<string> LiveFilteringProperties { get; } = new ObservableCollection<string>();

        private class FilteredView : ICollectionView
        {
            public IEnumerable Source;

            private IEnumerable Items => (Source ?? new object[0]).Cast<object>().Where(i => Filter == null || Filter(i));

            public IEnumerator GetEnumerator() => Items.GetEnumerator();

            public event NotifyCollectionChangedEventHandler CollectionChanged { add { } remove { } }
            public event EventHandler CurrentChanged { add { } remove { } }
            public event CurrentChangingEventHandler CurrentChanging { add { } remove { } }

            public bool CanFilter => true;
            public bool CanGroup => false;
            public bool CanSort => false;
            public CultureInfo Culture { get; set; }
            public object CurrentItem => null;
            public int CurrentPosition => -1;
            public Predicate<object> Filter { get; set; }
            public ObservableCollection<GroupDescription> GroupDescriptions { get; } = new ObservableCollection<GroupDescription>();
            public ReadOnlyObservableCollection<object> Groups => null;
            public bool IsCurrentAfterLast => false;
            public bool IsCurrentBeforeFirst => true;
            public bool IsEmpty => !Items.Cast<object>().Any();
            public SortDescriptionCollection SortDescriptions { get; } = new SortDescriptionCollection();
            public IEnumerable SourceCollection => Source;
            public bool Contains(object item) => Items.Cast<object>().Contains(item);
            public IDisposable DeferRefresh() => new Deferred();
            public bool MoveCurrentTo(object item) => false;
            public bool MoveCurrentToFirst() => false;
            public bool MoveCurrentToLast() => false;
            public bool MoveCurrentToNext() => false;
            public bool MoveCurrentToPosition(int position) => false;
            public bool MoveCurrentToPrevious() => false;
            public void Refresh() { }

            private class Deferred : IDisposable
            {
                public void Dispose() { }
            }
        }
    }
}
