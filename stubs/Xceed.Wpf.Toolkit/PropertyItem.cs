// Stand-in for Xceed.Wpf.Toolkit's PropertyGrid.PropertyItem and Editors.ITypeEditor (outside library, not
// served): a property grid row (the object it edits, the property and its shown name, its value, read-only
// or not) and the custom editor contract that the parts' editors implement (the control bound to the row's Value).
// The row shows its name in column 0 of a two-column Grid inside a Border named PART_Name, there as soon as
// ApplyTemplate returns, and beside it the editor its grid made for it, with the row as the editor's DataContext.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyItem : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), typeof(PropertyItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PropertyItem)d).ValueChanged?.Invoke((PropertyItem)d, e)));

        internal event System.EventHandler<DependencyPropertyChangedEventArgs> ValueChanged;

        public PropertyItem()
        {
            var name = new FrameworkElementFactory(typeof(Border), "PART_Name");
            name.SetValue(FrameworkElement.WidthProperty, 150.0);
            name.AppendChild(new FrameworkElementFactory(typeof(Grid)));
            var row = new FrameworkElementFactory(typeof(DockPanel));
            row.AppendChild(name);
            row.AppendChild(new FrameworkElementFactory(typeof(Border), "PART_Editor"));
            Template = new ControlTemplate(typeof(PropertyItem)) { VisualTree = row };
        }

        /// <summary>
        /// The control that edits Value, shown beside the name.
        /// </summary>
        internal FrameworkElement Editor { get; set; }

        /// <summary>
        /// The name of the edited property on Instance.
        /// </summary>
        public string PropertyName { get; set; }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// The object whose property this row edits.
        /// </summary>
        public object Instance { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// The edited property of Instance, and the name the row shows for it.
        /// </summary>
        public System.ComponentModel.PropertyDescriptor PropertyDescriptor { get; set; }

        public string DisplayName { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var nameGrid = (Grid)((Border)GetTemplateChild("PART_Name")).Child;
            nameGrid.ColumnDefinitions.Add(new ColumnDefinition());
            nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            nameGrid.Children.Add(new TextBlock { Text = DisplayName });
            Editor.DataContext = this;
            ((Border)GetTemplateChild("PART_Editor")).Child = Editor;
        }
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }
}
