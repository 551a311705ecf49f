using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Right-click menu of a dashboard item in the screen hierarchy: opens at once on the clicked element and acts on the
    /// editor's current selection.
    /// </summary>
    public class ItemsContextMenu : ContextMenu
    {
        private readonly EditorModel model;

        public ItemsContextMenu(object dataContext, FrameworkElement target)
        {
            // The item's element holds the item; the editor model is the data context of an element above it.
            DependencyObject element = target;
            while (element != null && (model = (element as FrameworkElement)?.DataContext as EditorModel) == null)
            {
                element = VisualTreeHelper.GetParent(element);
            }
            if (model == null) return;

            DataContext = dataContext;
            Add("Cut", () => model.Commands.Cut(true));
            Add("Copy", () => model.Commands.Copy(true));
            Add("Paste", () => model.Commands.Paste(true));
            Add("Delete", () => model.Commands.DeleteSelection(true));
            Items.Add(new Separator());
            Add("Create layer from selection", () => model.Commands.CreateLayerFromSelection());
            Add("Create group from selection", () => model.Commands.CreateGroupFromSelection());

            PlacementTarget = target;
            IsOpen = true;
        }

        private void Add(string header, Action action)
        {
            var item = new MenuItem { Header = header };
            item.Click += (s, e) => action();
            Items.Add(item);
        }
    }
}
