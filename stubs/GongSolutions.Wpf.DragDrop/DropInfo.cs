// Stand-in for GongSolutions.Wpf.DragDrop's DropInfo and the helpers that work out a drop target (outside
// library, not served): where a drop lands in an items control (the item container under the point, its
// index, the items panel's orientation and direction, the group), as a drop info built from a drag event.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public enum EventType
    {
        Auto,
        Tunneled,
        Bubbled,
        TunneledBubbled
    }

    public enum ScrollingMode
    {
        None,
        HorizontalOnly,
        VerticalOnly,
        Both
    }

    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4
    }

    /// <summary>
    /// A drop at the point of a drag event over sender: the dragged data and where it lands.
    /// </summary>
    public class DropInfo : IDropInfo
    {
        public DropInfo(object sender, DragEventArgs e, IDragInfo dragInfo, EventType eventType)
        {
            DragInfo = dragInfo;
            KeyStates = e.KeyStates;
            EventType = eventType;
            Data = dragInfo?.DataFormat != null && e.Data.GetDataPresent(dragInfo.DataFormat.Name) ? e.Data.GetData(dragInfo.DataFormat.Name) : e.Data;
            VisualTarget = sender as UIElement;
            DropPosition = VisualTarget != null ? e.GetPosition(VisualTarget) : default(Point);
            // In an items control the drop lands before the nearest item, or after it past its middle; with no item, at the end.
            if (VisualTarget is ItemsControl itemsControl)
            {
                VisualTargetOrientation = itemsControl.GetItemsPanelOrientation();
                TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                VisualTargetItem = itemsControl.GetItemContainerAt(DropPosition, VisualTargetOrientation);
                InsertIndex = itemsControl.Items.Count;
                if (VisualTargetItem != null)
                {
                    var p = e.GetPosition(VisualTargetItem);
                    var after = VisualTargetOrientation == Orientation.Vertical ? p.Y > VisualTargetItem.RenderSize.Height / 2 : p.X > VisualTargetItem.RenderSize.Width / 2;
                    TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(VisualTargetItem);
                    InsertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(VisualTargetItem) + (after ? 1 : 0);
                }
            }
        }

        public EventType EventType { get; }
        public IDragInfo DragInfo { get; protected set; }
        public DragDropKeyStates KeyStates { get; protected set; }
        public object Data { get; protected set; }
        public UIElement VisualTarget { get; protected set; }
        public UIElement VisualTargetItem { get; protected set; }
        public ScrollViewer TargetScrollViewer { get; protected set; }
        public ScrollingMode TargetScrollingMode { get; protected set; }
        public Point DropPosition { get; protected set; }
        public CollectionViewGroup TargetGroup { get; protected set; }
        public Orientation VisualTargetOrientation { get; protected set; }
        public FlowDirection VisualTargetFlowDirection { get; protected set; }
        public object TargetItem { get; protected set; }
        public IEnumerable TargetCollection { get; protected set; }
        public int InsertIndex { get; protected set; }
        public RelativeInsertPosition InsertPosition { get; protected set; }
        public DragDropEffects Effects { get; set; }
    }
}

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class DropTargetExtensions
    {
        public static bool IsDropTarget(this UIElement element) => element != null && DragDrop.GetIsDropTarget(element);

        /// <summary>The nearest ancestor marked as a drop target; null when none.</summary>
        public static UIElement TryGetNextAncestorDropTargetElement(this UIElement element)
        {
            for (var parent = element == null ? null : VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is UIElement ui && ui.IsDropTarget())
                    return ui;
            }
            return null;
        }

        public static T GetVisualAncestor<T>(this DependencyObject d) where T : DependencyObject
        {
            for (var parent = d == null ? null : VisualTreeHelper.GetParent(d); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T found)
                    return found;
            }
            return null;
        }

        /// <summary>The item container hit at the point (relative to the items control); null when none.</summary>
        public static UIElement GetItemContainerAt(this ItemsControl itemsControl, Point position)
        {
            var hit = itemsControl.InputHitTest(position) as DependencyObject;
            for (var d = hit; d != null && d != itemsControl; d = VisualTreeHelper.GetParent(d))
            {
                if (d is UIElement ui && ItemsControl.ItemsControlFromItemContainer(d) != null && ItemsControl.ItemsControlFromItemContainer(d).ItemContainerGenerator.ItemFromContainer(d) != DependencyProperty.UnsetValue)
                    return ui;
            }
            return null;
        }

        /// <summary>
        /// The container nearest to the point along the panel's orientation (the one whose extent on
        /// that axis holds the point, else the closest).
        /// </summary>
        public static UIElement GetItemContainerAt(this ItemsControl itemsControl, Point position, Orientation searchDirection)
        {
            UIElement best = null;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < itemsControl.Items.Count; i++)
            {
                if (!(itemsControl.ItemContainerGenerator.ContainerFromIndex(i) is UIElement container) || !container.IsVisible)
                    continue;
                var bounds = container.TransformToAncestor(itemsControl).TransformBounds(new Rect(container.RenderSize));
                double p = searchDirection == Orientation.Vertical ? position.Y : position.X;
                double start = searchDirection == Orientation.Vertical ? bounds.Top : bounds.Left;
                double end = searchDirection == Orientation.Vertical ? bounds.Bottom : bounds.Right;
                double distance = p < start ? start - p : p > end ? p - end : 0;
                if (distance < bestDistance)
                {
                    best = container;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>The group (of a grouped view) whose header or items hold the point; null when ungrouped.</summary>
        public static CollectionViewGroup FindGroup(this ItemsControl itemsControl, Point position)
        {
            var hit = itemsControl.InputHitTest(position) as DependencyObject;
            for (var d = hit; d != null && d != itemsControl; d = VisualTreeHelper.GetParent(d))
            {
                if (d is GroupItem group)
                    return itemsControl.ItemContainerGenerator.ItemFromContainer(group) as CollectionViewGroup;
            }
            return null;
        }

        public static Orientation GetItemsPanelOrientation(this ItemsControl itemsControl)
        {
            var panel = itemsControl.GetVisualDescendent<ItemsPresenter>()?.GetVisualDescendent<Panel>();
            switch (panel)
            {
                case StackPanel stack: return stack.Orientation;
                case WrapPanel wrap: return wrap.Orientation;
                case VirtualizingStackPanel vstack: return vstack.Orientation;
                default: return Orientation.Vertical;
            }
        }

        public static FlowDirection GetItemsPanelFlowDirection(this ItemsControl itemsControl)
        {
            return itemsControl.GetVisualDescendent<ItemsPresenter>()?.GetVisualDescendent<Panel>()?.FlowDirection ?? itemsControl.FlowDirection;
        }

        /// <summary>The point (relative to relativeTo) lies on the element.</summary>
        public static bool DirectlyOverElement(this Point point, UIElement element, UIElement relativeTo)
        {
            if (element == null || relativeTo == null)
                return false;
            var bounds = element.TransformToAncestor(relativeTo).TransformBounds(new Rect(element.RenderSize));
            return bounds.Contains(point);
        }

        /// <summary>The size of a tree view item's header alone (without its children).</summary>
        public static Size GetHeaderSize(this TreeViewItem item)
        {
            var header = item.Template?.FindName("PART_Header", item) as FrameworkElement;
            return header != null ? header.RenderSize : item.RenderSize;
        }
    }

    public static class HitTestUtilities
    {
        /// <summary>The hit element at the point (relative to sender) is, or lies inside, a T.</summary>
        public static bool HitTest4Type<T>(object sender, Point elementPosition) where T : UIElement
        {
            var hit = (sender as UIElement)?.InputHitTest(elementPosition) as DependencyObject;
            return hit is T || hit.GetVisualAncestor<T>() != null;
        }
    }
}
