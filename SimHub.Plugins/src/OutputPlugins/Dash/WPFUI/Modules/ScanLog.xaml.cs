using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI.Modules
{
	/// <summary>
	/// Logique d'interaction pour ScanLog.xaml
	/// </summary>
	public partial class ScanLog : UserControl
	{
		/// <summary>
		/// Has no behaviour beyond loading the markup defined for this control.
		/// </summary>
		public ScanLog()
		{
			InitializeComponent();
		}
	}
}
