/*
 * Fills the cbDatadource combo box with the data source names a LED range can use. It lists nine
 * fixed telemetry names first, then each additional LED value key from the plugin instance,
 * prefixed with "ExternalScript." and sorted.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
	using System.Linq;
	
	
	public partial class LedLayoutEditorItem : System.Windows.Controls.UserControl {
		
		public LedLayoutEditorItem() {
			this.InitializeComponent();
			System.Collections.Generic.List<string> availableProperties = new System.Collections.Generic.List<string>();
			availableProperties.Add("Rpms");
			availableProperties.Add("FuelLaps");
			availableProperties.Add("FuelPercent");
			availableProperties.Add("AllTimeBestDelta");
			availableProperties.Add("SessionBestDelta");
			availableProperties.Add("AllTimeBestDeltaProgress");
			availableProperties.Add("SessionBestDeltaProgress");
			availableProperties.Add("Turbo");
			availableProperties.Add("TurboPercent");
			// With no plugin instance, only the nine fixed names are offered.
			if ((SerialDashPlugin.Instance != null)) {
				availableProperties.AddRange(SerialDashPlugin.Instance.AdditionnalLedValues.Select(i => string.Format("ExternalScript.{0}", i.Key)).OrderBy(i => i));
			}
			this.cbDatadource.ItemsSource = availableProperties;
		}
	}
}
