/*
 * Dialog content titled "Settings" that turns on the OK button after its XAML components are
 * initialized.
 */
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI {
	/// <summary>
	/// Interaction logic for RGBMatrixLedSettings.xaml
	/// </summary>
	public partial class RGBMatrixLedSettings : SHDialogContentBase {
		public override string Title => "Settings";

		public RGBMatrixLedSettings() {
			InitializeComponent();

			ShowOk = true;
		}
	}
}
