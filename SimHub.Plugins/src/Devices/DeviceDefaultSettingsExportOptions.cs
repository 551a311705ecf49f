/*
 * Flags passed through GetSettings when exporting device default settings.
 */
namespace SimHub.Plugins.Devices {
	public sealed class DeviceDefaultSettingsExportOptions {
		public bool IncludeDashboardSettings { get; set; }
		public bool IncludeDashboardPlaylists { get; set; }
	}
}
