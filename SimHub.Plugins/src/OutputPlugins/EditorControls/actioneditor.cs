/*
 * A property-grid editor that lets the user pick one visible generated action by name and stores
 * that name as a string. When the DataContext gets a non-null value, it reads the names of the
 * actions that are not hidden from PluginManager.Instance.GeneratedActions and sorts them. It
 * wraps each name in a DashboardImage and shows the list with a "None" entry first. ResolveEditor
 * binds Value to the property item, and the combo box filter matches names by substring.
 */
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Linq;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Logique d'interaction pour ActionEditor.xaml
    /// </summary>
    public partial class ActionEditor : UserControl, ITypeEditor
    {
        public ActionEditor()
        {
            this.InitializeComponent();
            // The list is rebuilt on every data context change rather than once at construction.
            DataContextChanged += ImageEditor_DataContextChanged;
        }

        private void ImageEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the context becomes null, the previously loaded list stays in place.
            if (e.NewValue != null)
            {
                // load existing actions
                var names = PluginManager.Instance.GeneratedActions.Where(i => i.Value.Hidden == false).Select(i => i.Key).OrderBy(i => i).Select(i => i).ToList();

                UpdateSource(names.Select(i => new DashboardImage() { Name = i }).ToList());
            }
        }

        private void UpdateSource(List<DashboardImage> e)
        {
            var images = e.OrderBy(i => i.Name).ToList();
            // The entry is inserted after sorting, so it always stays first with null Data.
            images.Insert(0, new DashboardImage { Name = "None", Data = null });
            Image.ItemsSource = images;
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(ActionEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing stores an empty string, not null.
            Value = string.Empty;
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new Binding("Value");
            binding.Source = propertyItem;
            // A read-only item only flows from the property to the editor.
            binding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
            BindingOperations.SetBinding(this, ValueProperty, binding);

            return this;
        }

        private void Image_OnFilter(object sender, SHFilterComboBox.FilterEventArgs e)
        {
            if (e.Value is DashboardImage i)
                e.Show = FilterDash(e.Input, i.Name);
        }

        private bool FilterDash(string input, string name)
        {
            // The match ignores case, and null input or name counts as empty, so empty input shows
            // every entry; for example "pit" matches "PitLimiter".
            return (name ?? "").ToLower().Contains((input ?? "").ToLower());
        }
    }
}
