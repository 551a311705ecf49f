/*
 * A WPF user control that displays one SimplePlotViewModel, held in a dependency property so
 * markup can bind to it, and whose reset button widens the view model's Min and Max to the
 * opposite double extremes.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.ChartingWindow.Tools
{
	public partial class SimplePlotTool : UserControl, IComponentConnector
	{
		/// <summary>
		/// The default is null, so the property stays null until it is set or bound, and
		/// ResetClip_Click needs it set first.
		/// </summary>
		public static readonly DependencyProperty SimplePlotViewModelProperty =
			DependencyProperty.Register("SimplePlotViewModel", typeof(SimplePlotViewModel), typeof(SimplePlotTool),
				new PropertyMetadata(null));

		public SimplePlotTool()
		{
			// This builds the XAML-defined tree and hooks up its Click handlers.
			this.InitializeComponent();
		}

		public SimplePlotViewModel SimplePlotViewModel
		{
			get
			{
				return (SimplePlotViewModel) this.GetValue(SimplePlotTool.SimplePlotViewModelProperty);
			}
			set
			{
				this.SetValue(SimplePlotTool.SimplePlotViewModelProperty, value);
			}
		}

		private void SHLinkButton_Click(object sender, RoutedEventArgs e)
		{ 
		}

		/// <summary>
		/// Swapping the extremes lets the next auto-bounds update replace both bounds with the
		/// first new value, e.g. Min becomes 0.5 and Max 0.5.
		/// </summary>
		private void ResetClip_Click(object sender, RoutedEventArgs e)
		{
			this.SimplePlotViewModel.Max = double.MinValue;

			this.SimplePlotViewModel.Min = double.MaxValue;
		}
	}
}
