/*
 * Code-behind for a small output preview control with two bindable dependency properties: an
 * output status and a wind settings object. Both default to null, and the CLR wrappers only read
 * and write the registered values.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.UI
{
	/// <summary>
	/// Logique d'interaction pour OutputPreviewSmall.xaml
	/// </summary>
	public partial class OutputPreviewSmall : UserControl
	{
		public OutputPreviewSmall()
		{
			this.InitializeComponent();
		}

		public OutputStatus OutputStatus
		{
			// The cast holds because registering with typeof(OutputStatus) makes WPF reject values
			// of any other type; null passes through.
			get { return (OutputStatus)this.GetValue(OutputStatusProperty); }
			set { this.SetValue(OutputStatusProperty, value); }
		}
		public static readonly DependencyProperty OutputStatusProperty = DependencyProperty.Register("OutputStatus", typeof(OutputStatus), typeof(OutputPreviewSmall), new PropertyMetadata(null));
		public SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettingsBase WindSettingsBase
		{
			get { return (SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettingsBase)this.GetValue(WindSettingsBaseProperty); }
			set { this.SetValue(WindSettingsBaseProperty, value); }
		}
		public static readonly DependencyProperty WindSettingsBaseProperty = DependencyProperty.Register("WindSettingsBase", typeof(SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettingsBase), typeof(OutputPreviewSmall), new PropertyMetadata(null));

	}
}
