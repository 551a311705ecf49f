/*
 * Supplies a property-grid editor for a string property. ResolveEditor binds the control's Value
 * to the grid item's Value, and the combo box's choices are reloaded from the edited dash item's
 * owner each time its drop-down opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using BindingMode = System.Windows.Data.BindingMode;
using Xceed.Wpf.Toolkit.PropertyGrid;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Interaction logic for WidgetEditor.xaml
    /// </summary>
    public partial class WidgetEditor : UserControl, ITypeEditor
    {
        /// <summary>
        /// Typed as string with a null default; binds two-way unless a binding says otherwise.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(string),
                typeof(WidgetEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public WidgetEditor()
        {
            InitializeComponent();
        }

        public string Value
        {
            get
            {
                return (string)this.GetValue(ValueProperty);
            }
            set
            {
                this.SetValue(ValueProperty, value);
            }
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            Binding valueBinding = new Binding("Value");
            valueBinding.Source = propertyItem;
            // Read-only items get a one-way binding, so edits here never write back to the
            // property.
            valueBinding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;

            BindingOperations.SetBinding(this, WidgetEditor.ValueProperty, valueBinding);

            // The control returns itself as the editor.
            return this;
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Rebuilt on every opening. The sender's data context must be a PropertyItem whose
            // Instance is an IGDashItem.
            cb.ItemsSource = ((sender as FrameworkElement).GetDataContext<PropertyItem>().Instance as GraphicalDash.Models.IGDashItem).Owner.Editor.GetWidgetsForTemplate();
        }
    }
}
