/*
 * Code-behind for a dialog content view that loads its XAML layout, then turns on the inherited
 * ShowOk flag.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration
{
	/// <summary>
	/// Interaction logic for VibrationTuningSettings.xaml
	/// </summary>
	public partial class VibrationTuningSettings : SHDialogContentBase
    {
		public VibrationTuningSettings()
		{
			InitializeComponent();

			// Set only after the markup has loaded.
			ShowOk = true;
		}
	}
}
