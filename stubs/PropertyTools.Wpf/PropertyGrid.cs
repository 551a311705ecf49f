// Stand-in for PropertyTools.Wpf's PropertyGrid (outside WPF control library, not served): one row
// per public property of SelectedObject, its name beside a text box bound to it (read-only when the
// property has no public setter).
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PropertyTools.Wpf
{
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, OnSelectedObjectChanged));

        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rows = new StackPanel();
            if (e.NewValue != null)
            {
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(e.NewValue))
                {
                    if (!property.IsBrowsable) continue;
                    var row = new DockPanel { Margin = new Thickness(2) };
                    row.Children.Add(new TextBlock { Text = property.Name, Width = 150 });
                    // This stub gives every property a text box. PropertyTools picks an editor by
                    // type, such as a check box for bool.
                    var box = new TextBox { IsReadOnly = property.IsReadOnly };
                    box.SetBinding(TextBox.TextProperty, new Binding(property.Name)
                    {
                        Source = e.NewValue,
                        Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                    });
                    row.Children.Add(box);
                    rows.Children.Add(row);
                }
            }
            ((PropertyGrid)d).Content = rows;
        }
    }
}
