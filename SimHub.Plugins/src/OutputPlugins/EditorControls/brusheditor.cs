/*
 * A property-grid editor for a Brush that hands the editing to a ColorBox control named CB.
 * ResolveEditor binds the property item's Value straight to CB's BrushProperty, two-way unless the
 * item is read-only. The editor's own Value property is not part of that path.
 */
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Logique d'interaction pour BrushEditor.xaml
    /// </summary>
    public partial class BrushEditor : UserControl, ITypeEditor
    {
        private static void valueChanged(DependencyObject d, DependencyPropertyChangedEventArgs baseValue)
        {
        }

        public BrushEditor()
        {
            this.InitializeComponent();
        }

        public Brush Value
        {
            get { return (Brush)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value);
                // Only assignments through this CLR setter copy the brush into CB; bindings and
                // direct SetValue calls bypass this line.
                CB.Brush = value;
            }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Brush), typeof(BrushEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(valueChanged)));

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new Binding("Value");
            binding.Source = propertyItem;
            binding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
            // Binding CB rather than this control's Value lets edits in the ColorBox reach the
            // property item directly.
            BindingOperations.SetBinding(CB, ColorBox.ColorBox.BrushProperty, binding);

            return this;
        }

        private void CB_ColorChanged(object sender, ColorBox.ColorChangedEventArgs e)
        {

        }
    }
}
