/*
 * Code-behind for a profile control whose only state is a bindable WindSettingsBase, which stays
 * null until a parent sets or binds it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.UI
{
	/// <summary>
	/// Logique d'interaction pour WindProfileControl.xaml
	/// </summary>
	public partial class WindProfileControl : UserControl
	{
		public WindProfileControl()
		{
			this.InitializeComponent();
		}

		public SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettingsBase WindSettingsBase
		{
			get { return (SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettingsBase)this.GetValue(WindSettingsBaseProperty); }
			// WPF bindings call SetValue directly and skip this setter, so any reaction to changes
			// belongs in property metadata callbacks.
			set { this.SetValue(WindSettingsBaseProperty, value); }
		}
		public static readonly DependencyProperty WindSettingsBaseProperty = DependencyProperty.Register("WindSettingsBase", typeof(SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettingsBase), typeof(WindProfileControl), new PropertyMetadata(null));
	}
}
