// Stand-in for GongSolutions.Wpf.DragDrop's drop-target side (outside library, not served): the attached
// properties the XAML sets (IsDragSource, IsDropTarget, DropHandler), which start a drag of an items control's
// item and hand drops to the drop handler, the drop-target/drop-info contracts, a default handler that reorders
// an item inside its own list, and the visual-tree helper the parts call.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        object SourceItem { get; }
        IEnumerable SourceCollection { get; }
        int SourceIndex { get; }
        IEnumerable SourceItems { get; }
        object Data { get; set; }
        DragDropEffects Effects { get; set; }
        DataFormat DataFormat { get; }
    }

    public interface IDropInfo
    {
        IDragInfo DragInfo { get; }
        object Data { get; }
        object TargetItem { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void DragEnter(IDropInfo dropInfo);
        void DragLeave(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public class DefaultDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = dropInfo.DragInfo?.SourceItem != null && dropInfo.TargetCollection is IList ? DragDropEffects.Move : DragDropEffects.None;
        }

        public virtual void DragEnter(IDropInfo dropInfo)
        {
        }

        public virtual void DragLeave(IDropInfo dropInfo)
        {
        }

        /// <summary>Moves the dragged item to the insert index; an item from another list is inserted.</summary>
        public virtual void Drop(IDropInfo dropInfo)
        {
            // This stub never removes the item from a different source list; the library's default
            // handler removes moved items from their source collection.
            var target = dropInfo.TargetCollection as IList;
            var item = dropInfo.DragInfo?.SourceItem;
            if (target == null || item == null) return;
            var index = dropInfo.InsertIndex;
            var old = target.IndexOf(item);
            if (old >= 0)
            {
                target.RemoveAt(old);
                if (old < index) index--;
            }
            target.Insert(System.Math.Max(0, System.Math.Min(index, target.Count)), item);
        }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        public static readonly DependencyProperty DropTargetScrollViewerProperty = DependencyProperty.RegisterAttached("DropTargetScrollViewer", typeof(System.Windows.Controls.ScrollViewer), typeof(DragDrop));
        public static readonly DependencyProperty DropScrollingModeProperty = DependencyProperty.RegisterAttached("DropScrollingMode", typeof(ScrollingMode), typeof(DragDrop), new PropertyMetadata(ScrollingMode.Both));

        public static System.Windows.Controls.ScrollViewer GetDropTargetScrollViewer(UIElement target) => (System.Windows.Controls.ScrollViewer)target?.GetValue(DropTargetScrollViewerProperty);
        public static ScrollingMode GetDropScrollingMode(UIElement target) => (ScrollingMode)target.GetValue(DropScrollingModeProperty);

        // The item pressed in a drag source (until released or dragged), where, and the drag running now.
        static DragInfo pressed;
        static Point pressedAt;
        static IDragInfo dragged;

        static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            if ((bool)e.NewValue && d is ItemsControl)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
        }

        static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            var container = itemsControl.ContainerFromElement((DependencyObject)e.OriginalSource);
            var item = container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            // Only the pressed item is carried, while the library drags all selected items of a
            // multi-select list.
            pressed = item == null ? null : new DragInfo { SourceItem = item, SourceIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container), SourceItems = new[] { item }, SourceCollection = itemsControl.ItemsSource };
            pressedAt = e.GetPosition(itemsControl);
        }

        static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) => pressed = null;

        /// <summary>Past the system's minimum drag distance the pressed item is dragged, carried under the drag info's format.</summary>
        static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var moved = e.GetPosition((IInputElement)sender) - pressedAt;
            if (pressed == null || e.LeftButton != MouseButtonState.Pressed || (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
                return;
            dragged = pressed;
            pressed = null;
            new DefaultDragHandler().StartDrag(dragged);
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(dragged.DataFormat.Name, dragged.Data), dragged.Effects);
            dragged = null;
        }

        static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragEnter -= DropTarget_DragEvent;
            element.DragOver -= DropTarget_DragEvent;
            element.DragLeave -= DropTarget_DragEvent;
            element.Drop -= DropTarget_DragEvent;
            if ((bool)e.NewValue)
            {
                element.DragEnter += DropTarget_DragEvent;
                element.DragOver += DropTarget_DragEvent;
                element.DragLeave += DropTarget_DragEvent;
                element.Drop += DropTarget_DragEvent;
            }
        }

        /// <summary>Hands the drag event, as a drop info, to the element's drop handler (the default one when none is set).</summary>
        static void DropTarget_DragEvent(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo(sender, e, dragged, EventType.Bubbled);
            var handler = GetDropHandler((UIElement)sender) ?? new DefaultDropHandler();
            if (e.RoutedEvent == UIElement.DragEnterEvent)
                handler.DragEnter(dropInfo);
            else if (e.RoutedEvent == UIElement.DragOverEvent)
                handler.DragOver(dropInfo);
            else if (e.RoutedEvent == UIElement.DragLeaveEvent)
                handler.DragLeave(dropInfo);
            else
                handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }
    }
}

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>First descendant of type T, breadth first.</summary>
        public static T GetVisualDescendent<T>(this DependencyObject d) where T : DependencyObject
        {
            var queue = new System.Collections.Generic.Queue<DependencyObject>();
            if (d != null) queue.Enqueue(d);
            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(cur); i++)
                {
                    var child = VisualTreeHelper.GetChild(cur, i);
                    if (child is T found) return found;
                    queue.Enqueue(child);
                }
            }
            return null;
        }
    }
}
