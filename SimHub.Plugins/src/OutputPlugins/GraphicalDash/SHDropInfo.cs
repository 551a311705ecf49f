/*
 * Works out where a drag-and-drop would land, extending the GongSolutions DropInfo. The
 * constructor picks the drop target element, climbing to an ancestor if the sender isn't one, then
 * finds its scroll viewer and scrolling mode. For an items control it finds the item container
 * under the pointer. From where the pointer falls within that item's height, it sets
 * TargetCollection, InsertIndex, TargetItem and InsertPosition.
 */
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
	public class SHDropInfo : DropInfo
	{
		private readonly ItemsControl itemParent;

		public SHDropInfo(object sender, DragEventArgs e, IDragInfo dragInfo, EventType eventType)
					: base(sender, e, dragInfo, eventType)
		{
			this.DragInfo = dragInfo;
			this.KeyStates = e.KeyStates;
			var dataFormat = dragInfo?.DataFormat;
			// If the drag carries the data format named by the drag info, only that payload is
			// unwrapped; otherwise the raw IDataObject is kept.
			this.Data = (dataFormat != null) && (e.Data.GetDataPresent(dataFormat.Name)) ? e.Data.GetData(dataFormat.Name) : e.Data;

			this.VisualTarget = sender as UIElement;
			if (!this.VisualTarget.IsDropTarget())
			{
				var next = VisualTarget.TryGetNextAncestorDropTargetElement();
				if (next != null)
				{
					this.VisualTarget = next;
				}
			}
			// A scroll viewer attached to the target takes priority. A TabControl scrolls the
			// viewer around its tab strip, and any other target uses its first descendant
			// ScrollViewer.
			var scrollViewer = DragDrop.GetDropTargetScrollViewer(this.VisualTarget);
			if (scrollViewer != null)
			{
				this.TargetScrollViewer = scrollViewer;
			}
			else if (this.VisualTarget is TabControl)
			{
				var panel = this.VisualTarget.GetVisualDescendent<TabPanel>();
				this.TargetScrollViewer = panel != null ? panel.GetVisualAncestor<ScrollViewer>() : null;
			}
			else
			{
				this.TargetScrollViewer = this.VisualTarget?.GetVisualDescendent<ScrollViewer>();
			}

			this.TargetScrollingMode = this.VisualTarget != null ? DragDrop.GetDropScrollingMode(this.VisualTarget) : ScrollingMode.Both;

			this.DropPosition = this.VisualTarget != null ? e.GetPosition(this.VisualTarget) : default(Point);

			// Over a TabControl but outside its tab strip, construction stops here, so no target
			// collection or index is set.
			if (this.VisualTarget is TabControl && !HitTestUtilities.HitTest4Type<TabPanel>(this.VisualTarget, this.DropPosition))
			{
				return;
			}

			var vt = this.VisualTarget as ItemsControl;
			if (vt != null)
			{
				var visualTargetItem = vt.GetItemContainerAt(this.DropPosition);
				var directlyOver = visualTargetItem != null;

				this.TargetGroup = vt.FindGroup(this.DropPosition);

				this.VisualTargetOrientation = vt.GetItemsPanelOrientation();
				this.VisualTargetFlowDirection = vt.GetItemsPanelFlowDirection();

				// A pointer between items gets a second lookup along the panel orientation.
				// directlyOver then tells whether the pointer is really on that container.
				if (visualTargetItem == null)
				{
					visualTargetItem = vt.GetItemContainerAt(this.DropPosition, this.VisualTargetOrientation);
					directlyOver = this.DropPosition.DirectlyOverElement(visualTargetItem, vt);
				}

				if (visualTargetItem == null)
				{
					// nothing there, maybe there's space at the bottom?
					var viewGroup = this.TargetGroup;
					if ((viewGroup != null) && viewGroup.IsBottomLevel)
					{
						object targetItemLastLeaf = viewGroup.Items.FirstOrDefault();
						if (targetItemLastLeaf != null)
						{
							visualTargetItem = vt.ItemContainerGenerator.ContainerFromItem(targetItemLastLeaf) as UIElement;
							directlyOver = this.DropPosition.DirectlyOverElement(visualTargetItem, vt);
						}
					}
				}

				if (visualTargetItem != null)
				{
					this.itemParent = ItemsControl.ItemsControlFromItemContainer(visualTargetItem);
					this.VisualTargetOrientation = this.itemParent.GetItemsPanelOrientation();
					this.VisualTargetFlowDirection = this.itemParent.GetItemsPanelFlowDirection();

					// Orientation and flow direction are taken again from the container's own
					// parent, which can be a nested ItemsControl such as a TreeViewItem.
					this.InsertIndex = this.itemParent.ItemContainerGenerator.IndexFromContainer(visualTargetItem);
					this.TargetCollection = this.itemParent.ItemsSource ?? this.itemParent.Items;

					var treeViewItem = visualTargetItem as TreeViewItem;
					if (directlyOver || treeViewItem != null)
					{
						this.VisualTargetItem = visualTargetItem;
						this.TargetItem = this.itemParent.ItemContainerGenerator.ItemFromContainer(visualTargetItem);
					}

					var hasOpenTreeViewItem = treeViewItem != null && treeViewItem.HasHeader && treeViewItem.HasItems && treeViewItem.IsExpanded;
					// An expanded tree item is measured by its header only, so its visible
					// children don't stretch the zones.
					var visualTargetItemSize = hasOpenTreeViewItem ? treeViewItem.GetHeaderSize() : visualTargetItem.RenderSize;
					var posY = e.GetPosition(visualTargetItem).Y;
					var height = visualTargetItemSize.Height;
					var quarterHeight = height * 0.25;
					var threeQuarterHeight = height * 0.75;
					// For example, with a height of 40, a pointer below 20 inserts before the item
					// and one above 20 inserts after it; between 10 and 30 the center flag is also
					// added. For an expanded tree item, a pointer above 30 instead targets index 0
					// of its children.
					if (posY > height / 2)
					{
						if (hasOpenTreeViewItem && (posY < quarterHeight || posY > threeQuarterHeight))
						{
							this.VisualTargetItem = treeViewItem.ItemContainerGenerator.ContainerFromIndex(0) as UIElement;
							this.TargetItem = this.VisualTargetItem != null ? treeViewItem.ItemContainerGenerator.ItemFromContainer(this.VisualTargetItem) : null;
							this.TargetCollection = treeViewItem.ItemsSource ?? treeViewItem.Items;
							this.InsertIndex = 0;
							this.InsertPosition = RelativeInsertPosition.BeforeTargetItem;
						}
						else
						{
							this.InsertIndex++;
							this.InsertPosition = RelativeInsertPosition.AfterTargetItem;
						}
					}
					else
					{
						this.InsertPosition = RelativeInsertPosition.BeforeTargetItem;
					}
					if (posY > quarterHeight && posY < threeQuarterHeight)
					{
						if (treeViewItem != null)
						{
							// we are directly over a folder, let's assume that we want to drop something in this folder
							// and therefore set the target to the children of the folder, instead of its parent
							this.TargetCollection = treeViewItem.ItemsSource ?? treeViewItem.Items;
							this.InsertIndex = this.TargetCollection != null ? this.TargetCollection.OfType<object>().Count() : 0;
						}
						// indicate that we are directly over an element
						this.InsertPosition |= RelativeInsertPosition.TargetItemCenter;
					}
				}
				else
				{
					// With no item near the pointer, the drop appends to the end of the control's
					// own items.
					this.TargetCollection = vt.ItemsSource ?? vt.Items;
					this.InsertIndex = vt.Items.Count;
				}
			}
			else
			{
				this.VisualTargetItem = this.VisualTarget;
			}

			// The orientation worked out above ends as Vertical for every drop that reaches this
			// line.
			this.VisualTargetOrientation = Orientation.Vertical;
		}
	}
}
