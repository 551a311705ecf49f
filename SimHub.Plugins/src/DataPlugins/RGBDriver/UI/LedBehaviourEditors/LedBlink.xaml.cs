/*
 * WPF user control that adds one Label dependency property, defaulting to "Enable blinking", on
 * top of the layout its XAML loads through InitializeComponent in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors
{
		/// <summary>
		/// Logique d'interaction pour LedBlink.xaml
		/// </summary>
		public partial class LedBlink : UserControl
		{
				public static readonly DependencyProperty LabelProperty =
						DependencyProperty.Register("Label", typeof(string), typeof(LedBlink), new PropertyMetadata("Enable blinking"));

				public string Label
				{
						get { return (string)GetValue(LabelProperty); }
						set { SetValue(LabelProperty, value); }
				}

				public LedBlink()
				{
						InitializeComponent();
				}
		}
}
