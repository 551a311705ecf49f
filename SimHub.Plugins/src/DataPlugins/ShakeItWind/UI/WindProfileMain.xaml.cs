/*
 * Code-behind for the main profile view; it holds a bindable WindSettingsBase in a dependency
 * property that defaults to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.UI
{
	/// <summary>
	/// Logique d'interaction pour WindProfileMain.xaml
	/// </summary>
	public partial class WindProfileMain : UserControl
	{
		public WindProfileMain()
		{
			this.InitializeComponent();
		}

		public SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettingsBase WindSettingsBase
		{
			get { return (SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettingsBase)this.GetValue(WindSettingsBaseProperty); }
			set { this.SetValue(WindSettingsBaseProperty, value); }
		}
		/// <summary>
		/// The registered name must match the wrapper property name, WindSettingsBase, for XAML
		/// bindings to resolve it.
		/// </summary>
		public static readonly DependencyProperty WindSettingsBaseProperty = DependencyProperty.Register("WindSettingsBase", typeof(SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettingsBase), typeof(WindProfileMain), new PropertyMetadata(null));

	}
}
