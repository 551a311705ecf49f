/*
 * Code-behind for a status LED control that exposes one bindable boolean, Status, stored in a WPF
 * dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.UI
{
	/// <summary>
	/// Logique d'interaction pour ActiveStatusLed.xaml
	/// </summary>
	public partial class ActiveStatusLed : UserControl
	{
		public ActiveStatusLed()
		{
			this.InitializeComponent();
		}

		public bool Status
		{
			get { return (bool)this.GetValue(StatusProperty); }
			set { this.SetValue(StatusProperty, value); }
		}
		/// <summary>
		/// Defaults to false, so the LED reads as off until a value is set or bound.
		/// </summary>
		public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(bool), typeof(ActiveStatusLed), new PropertyMetadata(false));
	}
}
