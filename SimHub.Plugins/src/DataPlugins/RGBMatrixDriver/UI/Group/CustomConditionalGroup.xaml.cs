using System.Windows.Controls;
// using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Groups;


namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.Group {
	/// <summary>
	/// Interaction logic for CustomConditionalGroup.xaml
	/// </summary>
	public partial class CustomConditionalGroup : UserControl {
		/// <summary>
		/// Panel for a custom conditional group; its behaviour lives entirely in the markup.
		/// </summary>
		public CustomConditionalGroup() {
			InitializeComponent();
		}
	}
}
