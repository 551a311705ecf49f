// Stand-in for Xceed.Wpf.Toolkit's PropertyGrid (outside library, not served): a control that lists one
// row (PropertyItem) per browsable public property of its selected object, writes an edited row's value
// back to the object and raises PropertyValueChanged (the row as OriginalSource); PreparePropertyItem is raised
// for each row it builds, SelectedPropertyItem is the row that last took keyboard focus, SelectedObjectChanged
// is raised once the rows of a new SelectedObject are built; PropertyItemsControl is the part that shows the rows.
// It shows them one under the other, in their order. A row's editor is a new instance of its property's
// [Editor] ITypeEditor, else a combo box of its [ItemsSource] choices, else a nested PropertyGrid of an
// [ExpandableObject] value (whose changes and focused row become this grid's), else a text box that sets
// Value through the property's TypeConverter on Enter or when the focus leaves it.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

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

        public PropertyGrid()
        {
            var rows = new FrameworkElementFactory(typeof(PropertyItemsControl), "PART_PropertyItemsControl");
            rows.SetValue(ItemsControl.ItemsSourceProperty, Properties);
            Template = new ControlTemplate(typeof(PropertyGrid)) { VisualTree = rows };
        }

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
                item.Editor = CreateEditor(item);
                Properties.Add(item);
                PreparePropertyItem?.Invoke(this, new PropertyItemEventArgs(item));
            }
        }

        private FrameworkElement CreateEditor(PropertyItem row)
        {
            var attributes = row.PropertyDescriptor.Attributes;
            var editorType = attributes.OfType<EditorAttribute>().Select(a => Type.GetType(a.EditorTypeName))
                .FirstOrDefault(t => typeof(ITypeEditor).IsAssignableFrom(t));
            if (editorType != null)
                return ((ITypeEditor)Activator.CreateInstance(editorType)).ResolveEditor(row);
            if (attributes[typeof(ItemsSourceAttribute)] is ItemsSourceAttribute itemsSource)
            {
                var items = ((IItemsSource)Activator.CreateInstance(itemsSource.Type)).GetValues();
                var combo = new ComboBox { ItemsSource = items, DisplayMemberPath = nameof(Item.DisplayName),
                    SelectedItem = items.FirstOrDefault(i => Equals(i.Value, row.Value)), IsEnabled = !row.IsReadOnly };
                combo.SelectionChanged += (s, e) => row.Value = ((Item)combo.SelectedItem).Value;
                return combo;
            }
            if (attributes[typeof(ExpandableObjectAttribute)] != null)
            {
                var nested = new PropertyGrid { SelectedObject = row.Value };
                nested.PropertyValueChanged += (s, e) => PropertyValueChanged?.Invoke(this, e);
                // Raised after every focus-within change, so the nested grid already holds its newly focused row
                // and this replaces the row of this grid that took the focus around it.
                nested.GotKeyboardFocus += (s, e) => SelectedPropertyItem = nested.SelectedPropertyItem;
                return nested;
            }
            var converter = row.PropertyDescriptor.Converter;
            var box = new TextBox { Text = converter.ConvertToString(row.Value), IsReadOnly = row.IsReadOnly };
            void Commit()
            {
                // An unedited text sets nothing, so passing through a box records no change.
                if (box.Text == converter.ConvertToString(row.Value))
                    return;
                object value;
                try
                {
                    value = converter.ConvertFromString(box.Text);
                }
                catch (Exception)
                {
                    value = row.Value;
                }
                row.Value = value;
                box.Text = converter.ConvertToString(row.Value);
            }
            box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                    Commit();
            };
            // Before the focus moves, so the change is raised while this row is still the selected one.
            box.PreviewLostKeyboardFocus += (s, e) => Commit();
            return box;
        }
    }
}
