// Stand-in for Xceed.Wpf.Toolkit's PropertyGrid.PropertyItem and Editors.ITypeEditor (outside library, not
// served): a property grid row (the object it edits, the property and its shown name, its value, read-only
// or not) and the custom editor contract that the parts' editors implement (the control bound to the row's Value).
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
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }
}
