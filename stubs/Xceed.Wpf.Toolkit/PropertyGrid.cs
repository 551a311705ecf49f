// Stand-in for Xceed.Wpf.Toolkit's PropertyGrid (outside library, not served): a control that lists one
// row (PropertyItem) per browsable public property of its selected object, writes an edited row's value
// back to the object and raises PropertyValueChanged (the row as OriginalSource); PreparePropertyItem is raised
// for each row it builds, SelectedPropertyItem is the row that last took keyboard focus, SelectedObjectChanged
// is raised once the rows of a new SelectedObject are built; PropertyItemsControl is the part that shows the rows.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyValueChangedEventArgs : RoutedEventArgs
    {
        public PropertyValueChangedEventArgs(object source, object oldValue, object newValue) : base(null, source)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);

    public class PropertyItemEventArgs : RoutedEventArgs
    {
        public PropertyItemEventArgs(PropertyItem propertyItem)
        {
            PropertyItem = propertyItem;
        }

        public PropertyItem PropertyItem { get; }
    }

    public delegate void PropertyItemEventHandler(object sender, PropertyItemEventArgs e);

    public class PropertyItemsControl : ItemsControl
    {
    }

    public class PropertyGrid : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) =>
            {
                ((PropertyGrid)d).OnSelectedObjectChanged(e.OldValue, e.NewValue);
                ((PropertyGrid)d).SelectedObjectChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
            }));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        public ObservableCollection<PropertyItem> Properties { get; } = new ObservableCollection<PropertyItem>();

        public event PropertyValueChangedEventHandler PropertyValueChanged;

        public event PropertyItemEventHandler PreparePropertyItem;

        public event RoutedPropertyChangedEventHandler<object> SelectedObjectChanged;

        public object SelectedPropertyItem { get; private set; }

        protected virtual void OnSelectedObjectChanged(object oldValue, object newValue)
        {
            Properties.Clear();
            SelectedPropertyItem = null;
            if (newValue == null)
                return;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(newValue).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable))
            {
                var item = new PropertyItem { Instance = newValue, PropertyName = property.Name, IsReadOnly = property.IsReadOnly, Value = property.GetValue(newValue),
                    PropertyDescriptor = property, DisplayName = property.DisplayName };
                item.ValueChanged += (s, e) =>
                {
                    if (!property.IsReadOnly && !Equals(property.GetValue(newValue), e.NewValue))
                        property.SetValue(newValue, e.NewValue);
                    PropertyValueChanged?.Invoke(this, new PropertyValueChangedEventArgs(s, e.OldValue, e.NewValue));
                };
                item.IsKeyboardFocusWithinChanged += (s, e) =>
                {
                    if ((bool)e.NewValue)
                        SelectedPropertyItem = item;
                };
                Properties.Add(item);
                PreparePropertyItem?.Invoke(this, new PropertyItemEventArgs(item));
            }
        }
    }
}
