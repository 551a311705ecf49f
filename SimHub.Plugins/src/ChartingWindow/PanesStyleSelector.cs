/*
 * Gives every ToolViewModel item the ToolStyle and leaves other items to the default StyleSelector
 * result.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.ChartingWindow
{
	internal class PanesStyleSelector : StyleSelector
	{
		public Style ToolStyle { get; set; }

		public Style FileStyle { get; set; }

		public override Style SelectStyle(object item, DependencyObject container) {
			if (item is ToolViewModel) {
				return ToolStyle;
			}

			return base.SelectStyle(item, container);
		}
	}
}
