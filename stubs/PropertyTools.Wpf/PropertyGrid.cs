// Stand-in for PropertyTools.Wpf's PropertyGrid (outside library, not served): lists the public
// properties of SelectedObject, one row each, with a text box bound to the property (editable when it
// can be written).
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PropertyTools.Wpf
{
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, OnSelectedObjectChanged));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            if (e.NewValue != null)
            {
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(e.NewValue))
                {
                    if (!property.IsBrowsable)
                    {
                        continue;
                    }
                    int row = grid.RowDefinitions.Count;
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var label = new TextBlock { Text = property.DisplayName, Margin = new Thickness(2, 2, 8, 2) };
                    var editor = new TextBox { IsReadOnly = property.IsReadOnly, Margin = new Thickness(2) };
                    editor.SetBinding(TextBox.TextProperty, new Binding(property.Name)
                    {
                        Source = e.NewValue,
                        Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                    });
                    Grid.SetRow(label, row);
                    Grid.SetRow(editor, row);
                    Grid.SetColumn(editor, 1);
                    grid.Children.Add(label);
                    grid.Children.Add(editor);
                }
            }
            ((PropertyGrid)d).Content = new ScrollViewer { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }
}
