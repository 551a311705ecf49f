/*
 * Property-grid editor for a widget's variables. ResolveEditor records the edited widget and binds
 * the grid value. The edit button opens a variables dialog on that widget and passes it the
 * JavaScript extensions folder of the widget's editor.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    public partial class WidgetVariablesEditor : UserControl, ITypeEditor
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(VariablesContainer), typeof(WidgetVariablesEditor), new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true
            });

        /// <summary>
        /// Holds the grid's edited instance as a widget. It is null when that instance is not a
        /// WidgetItem, because it is set with an as-cast.
        /// </summary>
        public static readonly DependencyProperty WidgetItemProperty =
            DependencyProperty.Register("WidgetItem", typeof(WidgetItem), typeof(WidgetVariablesEditor), new PropertyMetadata(null));

        public WidgetVariablesEditor()
        {
            InitializeComponent();
        }

        public VariablesContainer Value
        {
            get { return (VariablesContainer)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public WidgetItem WidgetItem
        {
            get { return (WidgetItem)GetValue(WidgetItemProperty); }
            set { SetValue(WidgetItemProperty, value); }
        }

        /// <summary>
        /// Must run before the edit button is used, because editVariables_click reads WidgetItem
        /// and its Owner. The binding is one-way for read-only properties and two-way otherwise.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            WidgetItem = (propertyItem.Instance as WidgetItem);
            var binding = new Binding("Value")
            {
                Source = propertyItem
            };

            binding.Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay;
            BindingOperations.SetBinding(this, WidgetEditor.ValueProperty, binding);

            return this;
        }

        /// <summary>
        /// The widget itself, not Value, is handed to the dialog as its variables container, and
        /// this control is passed to ShowDialogWindow.
        /// </summary>
        private void editVariables_click(object sender, RoutedEventArgs e)
        {
            DashboardVariablesEditorDialog d = new DashboardVariablesEditorDialog()
            {
                VariablesContainer = WidgetItem,                
                ExtraJavascriptsExtensionsDirectory = WidgetItem.Owner.Editor.JSExtensionsFolder
            };
            d.ShowDialogWindow(this);
                
        }
    }
}
