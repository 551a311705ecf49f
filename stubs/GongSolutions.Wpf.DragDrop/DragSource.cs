// Stand-in for GongSolutions.Wpf.DragDrop's drag-source side (outside library, not served): the drag-source
// contract, the drag info a drag of an items control's item carries, a default handler that offers the dragged
// items for copy or move, and the list helpers the parts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);
        bool CanStartDrag(IDragInfo dragInfo);
        void Dropped(IDropInfo dropInfo);
        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);
        void DragCancelled();
        bool TryCatchOccurredException(Exception exception);
    }

    /// <summary>The item dragged out of an items control, its index and its control's ItemsSource.</summary>
    public class DragInfo : IDragInfo
    {
        public object SourceItem { get; set; }
        public IEnumerable SourceCollection { get; set; }
        public int SourceIndex { get; set; }
        public IEnumerable SourceItems { get; set; }
        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
        public DataFormat DataFormat { get; } = DataFormats.GetDataFormat("GongSolutions.Wpf.DragDrop");
    }

    public class DefaultDragHandler : IDragSource
    {
        /// <summary>One item is offered as itself, several as a list typed to their common type.</summary>
        public virtual void StartDrag(IDragInfo dragInfo)
        {
            var items = dragInfo.SourceItems?.Cast<object>().ToList() ?? new List<object>();
            dragInfo.Data = items.Count == 1 ? items[0] : items.Count > 1 ? Utilities.TypeUtilities.CreateDynamicallyTypedList(items) : null;
            dragInfo.Effects = dragInfo.Data != null ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
        }

        public virtual bool CanStartDrag(IDragInfo dragInfo) => true;

        public virtual void Dropped(IDropInfo dropInfo)
        {
        }

        public virtual void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public virtual void DragCancelled()
        {
        }

        public virtual bool TryCatchOccurredException(Exception exception) => false;
    }
}

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        /// <summary>A List&lt;T&gt; where T is the most derived type all the items share.</summary>
        public static IList CreateDynamicallyTypedList(this IEnumerable source)
        {
            var items = source.Cast<object>().ToList();
            Type common = null;
            foreach (var item in items.Where(i => i != null))
            {
                var t = item.GetType();
                if (common == null) common = t;
                while (!common.IsAssignableFrom(t)) common = common.BaseType;
            }
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(common ?? typeof(object)));
            foreach (var item in items) list.Add(item);
            return list;
        }

        /// <summary>The collection as an IList, or a list copy of it; null stays null.</summary>
        public static IList TryGetList(this IEnumerable enumerable)
        {
            if (enumerable is ICollectionView view) return view.SourceCollection as IList ?? view.SourceCollection?.Cast<object>().ToList();
            return enumerable as IList ?? enumerable?.Cast<object>().ToList();
        }
    }
}
