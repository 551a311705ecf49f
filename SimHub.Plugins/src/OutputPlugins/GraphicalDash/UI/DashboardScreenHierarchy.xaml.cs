/*
 * Code-behind for the tree of a dashboard screen's items. It handles keyboard shortcuts,
 * multi-selection, renaming, visibility and freeze toggles, search navigation and right-click
 * menus. Each handler reads the EditorModel from the control's data context, and the undoable
 * edits go through its Commands object. Selection works through IsSelected flags on the items:
 * Ctrl adds the clicked item, Shift flags a range of indexes within one parent collection, and a
 * plain click goes through SetSelectedItem. Each item's loaded tree element is stored on the item
 * as Container, and later handlers scroll that element into view after UpdateLayout.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TaltaZa.WPF;
using System.Collections.ObjectModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardScreenHierarchy : UserControl
    {
        public DashboardScreenHierarchy()
        {
            InitializeComponent();

            // Each shortcut is a new RoutedCommand bound on tvComponents alone, so Ctrl+X, C, V
            // and A work only while the tree has focus. The Model and Commands null checks make a
            // key press do nothing when no EditorModel is available.
            var CommandCut = new RoutedCommand();
            CommandCut.InputGestures.Add(new KeyGesture(Key.X, ModifierKeys.Control));
            tvComponents.CommandBindings.Add(new CommandBinding(CommandCut, (o, e) =>
            {
                Model?.Commands?.Cut(true);
            }));

            var CommandCopy = new RoutedCommand();
            CommandCopy.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
            tvComponents.CommandBindings.Add(new CommandBinding(CommandCopy, (o, e) =>
            {
                Model?.Commands?.Copy(true);
            }));

            var CommandPaste = new RoutedCommand();
            CommandPaste.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control));
            tvComponents.CommandBindings.Add(new CommandBinding(CommandPaste, (o, e) =>
            {
                Model?.Commands?.Paste(true);
            }));

            var CommandSelectAll = new RoutedCommand();
            CommandSelectAll.InputGestures.Add(new KeyGesture(Key.A, ModifierKeys.Control));
            tvComponents.CommandBindings.Add(new CommandBinding(CommandSelectAll, (o, e) =>
            {
                if (Model?.Dashboard?.SelectedScreen != null)
                {
                    // Select all first hands the last item to SetSelectedItem and then flags every
                    // entry of the screen's Items collection. On an empty Items collection,
                    // LastOrDefault passes null and the loop does nothing.
                    Model.Dashboard.SelectedScreen.SetSelectedItem(Model.Dashboard.SelectedScreen.Items.LastOrDefault(), true);
                    foreach (var item in Model.Dashboard.SelectedScreen.Items)
                    {
                        item.IsSelected = true;
                    }
                }
            }));
        }

        /// <summary>
        /// Key state is read live from Keyboard when the property is used, not from event
        /// arguments.
        /// </summary>
        private bool CtrlPressed => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        /// <summary>
        /// Looked up on every access rather than cached, so it always reflects the current data
        /// context.
        /// </summary>
        private EditorModel Model => this.GetDataContext<EditorModel>();

        private bool ShiftPressed => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

        /// <summary>
        /// When the old and new tree selections have different parent collections, this clears
        /// IsSelected on every item of the old collection, which keeps a multi-selection inside one
        /// collection. For example, going from an item in collection A to one in collection B
        /// unflags all of A. If either value is not an IGDashItem or either parent is null, no flag
        /// changes.
        /// </summary>
        private void CheckSelectionCollectionchange(RoutedPropertyChangedEventArgs<object> e)
        {
            if(e.OldValue is IGDashItem oldItem && e.NewValue is IGDashItem newItem)
            {
                ObservableCollection<IGDashItem> oldCollection = Model.Dashboard.GetParentCollection(oldItem);
                ObservableCollection<IGDashItem> newCollection = Model.Dashboard.GetParentCollection(newItem);
                if(oldCollection != null && newCollection != null && oldCollection != newCollection)
                {
                    foreach (var item in oldCollection)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        private void EditableTextBlock_TextChanged(object sender, string oldValue, string newvalue)
        {
            // Committing unchanged text records nothing. A real rename runs through
            // ItemChangePropertyValue inside an undo group, which is given a setter lambda that
            // captures the item along with the old and new names.
            if (oldValue != newvalue)
            {
                DrawableItem drawableItem = ((sender as FrameworkElement).DataContext as DrawableItem);
                using (Model.Commands.UndoGroup(false))
                {
                    Model.Commands.ItemChangePropertyValue((x) => drawableItem.Name = (string)x, oldValue, newvalue, true);
                }
            }
        }

        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Selects the double-clicked search result, clears the search text and runs
            // LocateSelection. UpdateLayout runs before BringIntoView so the tree can lay out, and
            // tviLoaded can record containers, before the scroll.
            IGDashItem newItem = (sender as FrameworkElement).DataContext as IGDashItem;
            Model.Dashboard.SelectedScreen.SelectedItem = newItem;
            Model.SearchText = null;
            Model.Commands.LocateSelection();
            tvComponents.UpdateLayout();
            newItem?.Container?.BringIntoView();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IGDashItem newItem = (sender as ListBox).SelectedItem as IGDashItem;

            // A null selection, such as when the result list is emptied, is ignored so the current
            // screen selection stays.
            if (newItem != null) Model.Dashboard.SelectedScreen.SelectedItem = newItem;

        }

        private void LocateSelection_Click(object sender, RoutedEventArgs e)
        {
            Model.Commands.LocateSelection();
            tvComponents.UpdateLayout();
            // Scrolls to the first selected item only, and does nothing if it has no recorded
            // Container.
            Model.Dashboard.SelectedScreen.GetSelectedItems(false).FirstOrDefault()?.Container?.BringIntoView();
        }

        private void LstSearchResult_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter on a search result follows the same steps as a double-click on it.
            if (e.Key == Key.Return)
            {
                IGDashItem newItem = lstSearchResult.SelectedItem as IGDashItem;
                if (newItem != null)
                {
                    Model.Dashboard.SelectedScreen.SelectedItem = newItem;
                    Model.SearchText = null;
                    Model.Commands.LocateSelection();
                    tvComponents.UpdateLayout();
                    newItem?.Container?.BringIntoView();
                }
            }
        }

        private void NewLayer_Click(object sender, RoutedEventArgs e)
        {
            Model.Commands.CreateLayer();
        }

        private void ToggleFreezedButton_Click(object sender, RoutedEventArgs e)
        {
            using (Model.Commands.UndoGroup(false))
            {
                DrawableItem drawableItem = (sender as FrameworkElement).DataContext as DrawableItem;
                // The value pair given to the command is (!current, current). For example, when
                // IsFreezedEx is true, the call receives false and then true.
                bool prevValue = !drawableItem.IsFreezedEx;
                Model.Commands.ItemChangePropertyValue((x) => drawableItem.IsFreezedEx = (bool)x, prevValue, !prevValue, false);
            }
        }

        private void ToggleVisibilityButton_Click(object sender, RoutedEventArgs e)
        {
            using (Model.Commands.UndoGroup(false))
            {
                DrawableItem drawableItem = (sender as FrameworkElement).DataContext as DrawableItem;
                // Same pattern as the freeze toggle, applied to Visible.
                bool prevValue = !drawableItem.Visible;
                Model.Commands.ItemChangePropertyValue((x) => drawableItem.Visible = (bool)x, prevValue, !prevValue, false);
            }
        }

        private void TreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                Model.Commands.DeleteSelection(true);
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Ctrl path: the new item is added to the flagged set, and SetSelectedItem is never
            // called, so earlier selections stay flagged.
            if (CtrlPressed)
            {
                if (e.NewValue is IGDashItem newItem)
                {
                    newItem.IsSelected = true;
                }
                CheckSelectionCollectionchange(e);
                e.Handled = true;
            }
            else
            {
                if (ShiftPressed)
                {
                    // Shift path: if the two items have different parents, the old collection is
                    // cleared and the code falls through to the plain-click path below.
                    CheckSelectionCollectionchange(e);
                    if (e.OldValue is IGDashItem oldItem && e.NewValue is IGDashItem newItem)
                    {
                        ObservableCollection<IGDashItem> oldCollection = Model.Dashboard.GetParentCollection(oldItem);
                        ObservableCollection<IGDashItem> newCollection = Model.Dashboard.GetParentCollection(newItem);
                        // With a shared parent, every index between the two positions is flagged
                        // inclusively. For example, old index 5 and new index 2 flag items 2, 3, 4
                        // and 5. The early return skips SetSelectedItem, so items flagged before
                        // stay flagged.
                        if (oldCollection == newCollection)
                        {
                            int oldIndex = oldCollection.IndexOf(oldItem);
                            int newIndex = oldCollection.IndexOf(newItem);

                            for (int i = Math.Min(oldIndex, newIndex); i <= Math.Max(oldIndex, newIndex); i++)
                            {
                                oldCollection[i].IsSelected = true;
                            }
                            e.Handled = true;
                            return;
                        }
                    }
                }

                CheckSelectionCollectionchange(e);
                // Plain click, or Shift across collections: the new item goes to the screen's
                // SetSelectedItem. A non-IGDashItem value is passed as null.
                Model?.Dashboard?.SelectedScreen?.SetSelectedItem(e.NewValue as IGDashItem, true);
                e.Handled = true;
            }
        }

        private void tviLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement tvi
                && tvi.DataContext is IGDashItem igItem)
            {
                // Records the element so the search and locate handlers can call BringIntoView on
                // it later.
                igItem.Container = tvi;

            }
        }

        private void TxtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // Down arrow moves focus from the search box to the result list. If nothing is
                // selected there, the first result is preselected so Enter acts at once.
                if (lstSearchResult.SelectedItem == null)
                {
                    lstSearchResult.SelectedItem = Model.SearchResults?.FirstOrDefault();
                }
                lstSearchResult.Focus();
            }
        }

        private void LeftBoundTreeView_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marks every RequestBringIntoView that reaches the tree's ScrollContentPresenter as
            // handled, so it goes no further up.
            e.Handled = true;
        }
        private void LeftBoundTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollContentPresenter descendent = (sender as TreeView).GetVisualDescendent<ScrollContentPresenter>();
            if (descendent != null)
            {
                // Removing the handler before adding it keeps repeated Loaded events from
                // attaching it twice.
                descendent.RequestBringIntoView -= LeftBoundTreeView_RequestBringIntoView;
                descendent.RequestBringIntoView += LeftBoundTreeView_RequestBringIntoView;
            }
        }



        private void me_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            IGDashItem drawableItem = (sender as FrameworkElement).GetDataContext<IGDashItem>();
            // Right-clicking an unflagged item first makes it the selection, so the menu is built
            // for what was clicked. Right-clicking an item that is already flagged keeps the
            // current multi-selection.
            if (!drawableItem.IsSelected)
            {
                Model.Dashboard.SelectedScreen.SetSelectedItem(drawableItem, true);
            }
            new ItemsContextMenu((sender as FrameworkElement).DataContext,sender as FrameworkElement);

            // Marking the event handled stops the tree's own handling of the right-button press.
            e.Handled = true;
        }
    }
}
