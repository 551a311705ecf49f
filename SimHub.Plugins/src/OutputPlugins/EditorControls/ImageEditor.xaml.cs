using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using BindingMode = System.Windows.Data.BindingMode;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Property grid editor of an item's image: picks one of the images of the item's dashboard by
    /// its name ("None" clears it).
    /// </summary>
    public partial class ImageEditor : UserControl, ITypeEditor
    {
        /// <summary>
        /// Two-way by default, so picking an image writes the name back to the bound property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(ImageEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ImageEditor()
        {
            InitializeComponent();
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new Binding("Value") { Source = propertyItem };
            // A read-only property binds one way, so the editor never writes it.
            binding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
            BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }

        private void Image_DropDownOpened(object sender, EventArgs e)
        {
            // Rebuilt at every opening, so images added to the dashboard since then show up;
            // without a bindable instance or dashboard only "None" is listed.
            var images = ((ViewModelExtensions.GetDataContext<PropertyItem>(this)?.Instance as IBindable)?.Owner?.Images)
                ?.OrderBy(i => i.Name).ToList() ?? new System.Collections.Generic.List<DashboardImage>();
            // "None" always stays first, ahead of the name-sorted images.
            images.Insert(0, new DashboardImage { Name = "None" });
            Image.ItemsSource = images;
        }

        private void Image_OnFilter(object sender, SHFilterComboBox.FilterEventArgs e)
        {
            if (e.Value is DashboardImage i)
                e.Show = (i.Name ?? "").ToLower().Contains((e.Input ?? "").ToLower());
        }
    }
}
