/*
 * Property-grid editor that reuses the foreground layer editor's control but lists the edited
 * screen's background layers instead. ResolveEditor binds Value to the grid item and sets Screen,
 * whose change callback fills the list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
	public class BackgroundLayerEditor : ForegroundLayerEditor
	{
		public override IEnumerable<Screen> AvailableLayers
		{
			get
			{
				return this.Screen?.AvailableBackgroundLayers;
			}
		}

		public override FrameworkElement ResolveEditor(PropertyItem propertyItem)
		{
			Binding binding = new Binding("Value");
			binding.Source = propertyItem;
			// Setting Screen runs the change callback, which fills the combo box from this
			// override of AvailableLayers. Setting the same screen again does not refill it.
			this.Screen = (propertyItem.Instance as Screen);
			binding.Mode = (propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay);
			BindingOperations.SetBinding(this, ForegroundLayerEditor.ValueProperty, binding);
			return this;
		}
	}
}
