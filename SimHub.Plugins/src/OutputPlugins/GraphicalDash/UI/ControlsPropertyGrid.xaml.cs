/*
 * Shows a property grid for the selected dashboard item and turns user edits into undoable editor
 * commands. When a value changes while the grid has keyboard focus and no undo is running, the
 * change is recorded on the edited instance and copied, by property name, to the other selected
 * items. Each property row gets a binding-editor button in its name cell when the row's wrapper
 * reports it can be bound. The button is placed by searching the row's visual tree. The scroll
 * position resets to the top only when the newly selected object's type is unrelated to the
 * previous one.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using SimHub.Plugins.OutputPlugins.EditorControls;
using static System.Net.Mime.MediaTypeNames;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour ControlsPropertyGrid.xaml
    /// </summary>
    public partial class ControlsPropertyGrid : UserControl
    {
        /// <summary>
        /// Registered with no default metadata, so the value stays null until the constructor
        /// assigns the shared workspace settings.
        /// </summary>
        public static readonly DependencyProperty WorkspaceSettingsProperty = DependencyProperty.Register(
            "WorkspaceSettings", typeof(WorkspaceSettings), typeof(ControlsPropertyGrid));

        public WorkspaceSettings WorkspaceSettings
        {
            get { return (WorkspaceSettings)GetValue(WorkspaceSettingsProperty); }
            set { SetValue(WorkspaceSettingsProperty, value); }
        }

        public ControlsPropertyGrid()
        {
            // Assigned before InitializeComponent, so the value is already in place when the XAML
            // content is built.
            this.WorkspaceSettings = Workspace.This.WorkspaceSettings;
            InitializeComponent();
            // Every row the grid prepares is passed through the same setup that adds the binding
            // button.
            pg.PreparePropertyItem += Pg_PreparePropertyItem;
        }

        /// <summary>
        /// Looked up from the data context through GetDataContext on each access rather than
        /// cached.
        /// </summary>
        EditorModel Model
        {
            get
            {
                return this.GetDataContext<EditorModel>();
            }
        }
            
        /// <summary>
        /// Sets IsFreezed to false through the command system inside an undo group, passing the
        /// current value as the old one so the unlock can be undone.
        /// </summary>
        private void btnUnlockItem_Click(object sender, RoutedEventArgs e)
        {
            using (Model.Commands.UndoGroup(false))
            {
                var item = Model.Dashboard.SelectedScreen.SelectedItem;
                Model.Commands.ItemChangePropertyValue(x => item.IsFreezed = (bool)x, item.IsFreezed, false);
            }
        }

        public event EventHandler<WidgetItem> OpenComponent;

        private void btnReadDoc_Click(object sender, RoutedEventArgs e)
        {
            // The help window is given the window hosting this control as its owner.
            var help = new HelpWindow((Model.Dashboard.SelectedScreen.SelectedItem as DrawableItem).HelpPath, Window.GetWindow(this));
            help.Show();
        }

        /// <summary>
        /// Applying the template first creates the row's visual tree, so the PART_Name search in
        /// PropertyItem_Loaded can find the name cell; the setup is then called directly with null
        /// event arguments.
        /// </summary>
        private void Pg_PreparePropertyItem(object sender, PropertyItemEventArgs e)
        {
            e.PropertyItem.ApplyTemplate();
            PropertyItem_Loaded(e.PropertyItem, null);
        }

        /// <summary>
        /// Finds the Border named PART_Name in the row template and treats its child as the Grid
        /// holding the name. It raises that grid's minimum height to 25 and, only when the wrapper
        /// reports CanBeBound, adds a right-aligned BindingEditorButton in column 1. Nothing is
        /// added if the border is not found.
        /// </summary>
        private void PropertyItem_Loaded(object sender, RoutedEventArgs e)
        {
            var pitem = sender as PropertyItem;
            pitem.Loaded -= PropertyItem_Loaded;
            var item = FindFirstVisualChildren<Border>(sender as DependencyObject, "PART_Name");
            if (item != null)
            {
                var nameGrid = item.Child as Grid;
                var wrapper = new PropertyItemWrapper(pitem, pitem);
                nameGrid.MinHeight = 25;
                if (wrapper.CanBeBound)
                {
                    var bindingEditor = new BindingEditorButton
                    {
                        HorizontalAlignment = HorizontalAlignment.Right,
                        PropertyItemWrapper = wrapper
                    };
                    Grid.SetColumn(bindingEditor, 1);
                    nameGrid.Children.Add(bindingEditor);
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own subtree, and a null
        /// name matches any name. Only FrameworkElements can match. For example, if a match lies
        /// inside child 0 and child 1 also matches, the match inside child 0 is returned. Returns
        /// null for a null root or when nothing matches.
        /// </summary>
        public static T FindFirstVisualChildren<T>(DependencyObject depObj, string name) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject ithChild = VisualTreeHelper.GetChild(depObj, i);
                    if (ithChild == null)
                        continue;
                    if (ithChild is T t && ithChild is FrameworkElement)
                    {
                        if (name == null || (ithChild as FrameworkElement).Name == name)
                        {
                            return t;
                        }
                    }
                    T childOfChild = FindFirstVisualChildren<T>(ithChild, name);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Same walk as FindFirstVisualChildren but lazily yields every match in the same order.
        /// After yielding a match it still descends into that match's children, so nested matches
        /// are returned as well.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj, string name) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject ithChild = VisualTreeHelper.GetChild(depObj, i);
                    if (ithChild == null)
                        continue;
                    if (ithChild is T t && ithChild is FrameworkElement)
                    {
                        if (name == null || (ithChild as FrameworkElement).Name == name)
                            yield return t;
                    }
                    foreach (T childOfChild in FindVisualChildren<T>(ithChild, name))
                        yield return childOfChild;
                }
            }
        }

        private void pg_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // The focus and IsUndoing checks keep value changes applied by undo, or made without
            // the user in the grid, from being recorded as new commands.
            if (pg.IsKeyboardFocusWithin && !Model.Commands.IsUndoing)
            {
                var pitem = e.OriginalSource as PropertyItem;
                // The target defaults to the selected dashboard item but is replaced by the
                // instance owning the grid's selected property item, which can be a nested object.
                object item = Model.Dashboard.SelectedScreen.SelectedItem; ;
                var selectedpg = (sender as PropertyGrid).SelectedPropertyItem as Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem;
                if (selectedpg != null)
                {
                    item = selectedpg.Instance;
                }
                var propDesc = pitem.PropertyDescriptor;
                // Recorded as an undoable command that writes through the property descriptor,
                // with the old and new values taken from the event.
                Model.Dashboard.Editor.Commands.ItemChangePropertyValue(i => propDesc.SetValue(item, i), e.OldValue, e.NewValue);

                // Apply to other items
                foreach (var x in Model.Dashboard.SelectedScreen.GetSelectedItems(false))
                {
                    // Each other selected item is matched by property name on its runtime type.
                    // Items without that property are skipped, and an exception while reading or
                    // setting one item is swallowed so the remaining items are still updated.
                    if (x != Model.Dashboard.SelectedScreen.SelectedItem) 
                    {
                        var prop = x.GetType().GetProperty(pitem.PropertyDescriptor.Name);
                        if (prop != null)
                        {
                            var declaredProperty = prop.DeclaringType.GetProperty(pitem.PropertyDescriptor.Name);
                            try
                            {
                                Model.Dashboard.Editor.Commands.ItemChangePropertyValue(i => declaredProperty.SetValue(x, i), declaredProperty.GetValue(x), e.NewValue);
                            }
                            catch { }
                        }
                    }
                }

                // Notify to force graph update
                var propItem = (sender as PropertyGrid).SelectedPropertyItem as Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem;
                // The screen is notified only when the edited instance is a BindingBase but not a
                // DrawableItem, and the property's display name is passed as the changed name.
                if (propItem != null && item is Models.BindingBase && !(item is Models.DrawableItem))
                {
                    Model.Dashboard.SelectedScreen.NotifyChildChangedChanged(new PropertyChangedEventArgs(propItem.DisplayName));
                }
            }
        }
        
        /// <summary>
        /// Re-raises an unhandled mouse wheel event on the sender's parent with the sender as
        /// source, so wheel input over this control reaches the enclosing scroll container.
        /// </summary>
        private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent,
                    Source = sender
                };
                (((Control)sender).Parent as UIElement).RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Type of the last selection for which the scroll position was reset.
        /// </summary>
        private Type lastType;

        /// <summary>
        /// Resets the scroll only when the new type and the last one are unrelated by inheritance.
        /// For example, moving between two items of the same type keeps the scroll position. A null
        /// selection leaves both the scroll and lastType unchanged.
        /// </summary>
        private void pg_SelectedObjectChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var currentType = pg.SelectedObject?.GetType();

            if (currentType != null)
            {
                if (lastType != null && currentType != null)
                {
                    if (lastType.IsAssignableFrom(currentType) || currentType.IsAssignableFrom(lastType))
                        return;
                }
                svMain.ScrollToHome();
                lastType = currentType;
            }            
        }

        private void ClosePerfAdvices_Click(object sender, RoutedEventArgs e)
        {
            perfWarn.Visibility = Visibility.Collapsed;
        }
    }
}
