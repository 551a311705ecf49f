/*
 * Property-grid editor for a property that holds a layer Screen. ResolveEditor binds Value to the
 * grid item's Value, one-way when the item is read-only, and stores the item's owning Screen.
 * Changing Screen refills the combo box from the virtual AvailableLayers, so subclasses choose
 * which layers are offered. The remove button clears Value.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    public partial class ForegroundLayerEditor : UserControl, ITypeEditor
	{
		/// <summary>
		/// Holds the chosen layer. It binds two-way by default, so a selection or a clear made here
		/// is written back to the bound source.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(Screen), typeof(ForegroundLayerEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, valueChanged));

		public static readonly DependencyProperty ScreenProperty = DependencyProperty.Register("Screen", typeof(Screen), typeof(ForegroundLayerEditor), new PropertyMetadata(null, new PropertyChangedCallback(Callback)));

		public ForegroundLayerEditor()
		{
			this.InitializeComponent();
		}

		private static void valueChanged(DependencyObject d, DependencyPropertyChangedEventArgs baseValue)
		{
		}

		public Screen Value
		{
			get
			{
				return (Screen)GetValue(ValueProperty);
			}
			set
			{
				SetValue(ValueProperty, value);
			}
		}

		public Screen Screen
		{
			get
			{
				return (Screen)GetValue(ScreenProperty);
			}
			set
			{
				SetValue(ScreenProperty, value);
			}
		}

		private static void Callback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ForegroundLayerEditor screenForegroundLayerEditor = d as ForegroundLayerEditor;
			// When Screen is null, AvailableLayers returns null and the combo box is left with no
			// items.
			screenForegroundLayerEditor.cb.ItemsSource = screenForegroundLayerEditor.AvailableLayers;
		}

		public virtual FrameworkElement ResolveEditor(PropertyItem propertyItem)
		{
			Binding binding = new Binding("Value");
			binding.Source = propertyItem;
			// The as cast gives null when the grid item's owner isn't a Screen, which leaves the
			// layer list empty.
			this.Screen = (propertyItem.Instance as Screen);
			binding.Mode = (propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay);
			BindingOperations.SetBinding(this, ValueProperty, binding);
			return this;
		}

		private void remove_Click(object sender, RoutedEventArgs e)
		{
			this.Value = null;
		}

		public virtual IEnumerable<Screen> AvailableLayers
		{
			get
			{
				return this.Screen?.AvailableForegroundLayers;
			}
		}
	}
}
