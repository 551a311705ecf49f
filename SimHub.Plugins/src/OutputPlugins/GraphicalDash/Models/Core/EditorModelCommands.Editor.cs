using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The editor's commands on the selection of the shown screen: copy/cut/paste, delete, layers and
    /// groups, screens. Each one is undone in one step.
    /// </summary>
    public partial class EditorModelCommands
    {
        /// <summary>
        /// The items last copied or cut (as dashboard JSON), shared by all the opened dashboards.
        /// </summary>
        internal static string CopiedItems { get; set; }

        private Screen Screen => editor.Dashboard.SelectedScreen;

        /// <summary>
        /// With stopOnSelectedLayer, a selected layer or group counts as one item (the screen hierarchy);
        /// otherwise the items selected inside it are taken.
        /// </summary>
        public void Copy(bool stopOnSelectedLayer)
        {
            var items = Screen?.GetSelectedItems(stopOnSelectedLayer);
            if (items == null || items.Count == 0)
                return;
            CopiedItems = JsonConvert.SerializeObject(items, ItemTypeWriter.Settings);
        }

        public void Cut(bool stopOnSelectedLayer)
        {
            Copy(stopOnSelectedLayer);
            DeleteSelection(stopOnSelectedLayer);
        }

        /// <summary>
        /// Adds copies of the copied items to the selected layer (with stopOnSelectedLayer) or the
        /// screen; they become the selection.
        /// </summary>
        public void Paste(bool stopOnSelectedLayer)
        {
            if (CopiedItems == null || Screen == null)
                return;
            var items = JsonConvert.DeserializeObject<List<IGDashItem>>(CopiedItems, EditorModel.SerializerSettings);
            var target = stopOnSelectedLayer && Screen.SelectedItem is ContainerItemBase layer ? layer : Screen;
            using (UndoGroup())
            {
                foreach (var item in items)
                    target.AddItem(item);
            }
            Screen.ClearSelection();
            foreach (var item in items)
                item.IsSelected = true;
            Screen.SelectedItem = items.LastOrDefault();
        }

        public void DeleteSelection(bool stopOnSelectedLayer)
        {
            var items = Screen?.GetSelectedItems(stopOnSelectedLayer);
            if (items == null || items.Count == 0)
                return;
            using (UndoGroup())
            {
                foreach (var item in items)
                    RemoveItem(item);
            }
            Screen.SelectedItem = null;
        }

        /// <summary>
        /// Takes the item out of its screen or container; undoing puts it back at its place.
        /// </summary>
        public void RemoveItem(IGDashItem item)
        {
            var undo = (item.ParentItem as ContainerItemBase ?? Screen)?.Remove(item);
            if (undo == null)
                return;
            UndoStack.Push(new UndoActionItem { UndoAction = undo });
            editor.Modified = true;
        }

        public void RemoveScreen(Screen screen)
        {
            var screens = editor.Dashboard.Screens;
            int index = screens.IndexOf(screen);
            if (index < 0)
                return;
            screens.RemoveAt(index);
            UndoStack.Push(new UndoActionItem { UndoAction = () => screens.Insert(index, screen) });
            editor.Modified = true;
        }

        /// <summary>
        /// A new empty layer on top of the shown screen.
        /// </summary>
        public void CreateLayer()
        {
            var layer = new Layer { Name = "Layer" };
            Screen?.AddItem(layer);
            Screen?.SetSelectedItem(layer);
        }

        public void CreateLayerFromSelection()
        {
            MoveSelectionInto(new Layer { Name = "Layer" });
        }

        public void CreateGroupFromSelection()
        {
            MoveSelectionInto(new GroupItem { Name = "Group" });
        }

        /// <summary>
        /// Puts the selected items (all in one container) into the new container, which takes the
        /// place of the first of them.
        /// </summary>
        private void MoveSelectionInto(ContainerItemBase container)
        {
            var items = Screen?.GetSelectedItems(true);
            if (items == null || items.Count == 0)
                return;
            var parent = items[0].ParentItem as ContainerItemBase ?? Screen;
            if (items.Any(i => (i.ParentItem as ContainerItemBase ?? Screen) != parent))
                return;
            int index = parent.Childrens.IndexOf(items[0]);
            using (UndoGroup())
            {
                parent.AddItem(container);
                foreach (var item in items.OrderBy(i => parent.Childrens.IndexOf(i)))
                {
                    RemoveItem(item);
                    container.AddItem(item);
                }
                int last = parent.Childrens.IndexOf(container);
                if (index >= 0 && index < last)
                {
                    parent.Childrens.Move(last, index);
                    UndoStack.Push(new UndoActionItem { UndoAction = () => parent.Childrens.Move(index, last) });
                }
            }
            Screen.SetSelectedItem(container);
        }

        /// <summary>
        /// Closes the groups opened to select an item inside them.
        /// </summary>
        public void DismissOpenedGroup()
        {
            Screen?.DismissOpenedGroup();
        }

        /// <summary>
        /// Opens (expands) the layers and groups holding the selected items, so the screen hierarchy
        /// shows them.
        /// </summary>
        public void LocateSelection()
        {
            var selected = Screen?.GetSelectedItems(false).Cast<IGDashItem>().ToList() ?? new List<IGDashItem>();
            if (Screen?.SelectedItem != null)
                selected.Add(Screen.SelectedItem);
            foreach (var item in selected)
            {
                for (var parent = item.ParentItem as ContainerItemBase; parent != null; parent = parent.ParentItem as ContainerItemBase)
                    parent.IsExpanded = true;
            }
        }
    }
}
