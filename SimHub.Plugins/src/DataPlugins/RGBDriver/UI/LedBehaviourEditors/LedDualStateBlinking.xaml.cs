/*
 * WPF user control with no members of its own beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors
{
		/// <summary>
		/// Logique d'interaction pour LedDualStateBlinking.xaml
		/// </summary>
		public partial class LedDualStateBlinking : UserControl
		{
				public LedDualStateBlinking()
				{
						InitializeComponent();
				}
		}
}
