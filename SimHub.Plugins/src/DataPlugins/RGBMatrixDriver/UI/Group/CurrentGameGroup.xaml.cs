using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.Group {
	/// <summary>
	/// Interaction logic for CurrentGameGroup.xaml
	/// </summary>
	public partial class CurrentGameGroup : UserControl {
		/// <summary>
		/// Panel for the current-game group condition; its behaviour lives in the markup.
		/// </summary>
		public CurrentGameGroup() {
			InitializeComponent();
		}
	}
}
