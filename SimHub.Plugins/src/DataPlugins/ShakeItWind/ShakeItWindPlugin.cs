using Newtonsoft.Json;
using System;
using System.Windows.Media;
using System.Windows.Threading;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.ShakeItWind
{
	/// <summary>
	/// Encapsulated plugin to manage output to wind shakers
	/// </summary>
	[PluginName("ShakeIt Wind")]
	[PluginAuthor("SimHub")]
	[PluginDescription("Provide ShakeIt simplified features for fans")]
	[CertifiedPlugin]
	public class ShakeItWindPlugin : WindBase, IWPFSettings, IPlugin, IDataPlugin, ISettingPlugin, IMainMenu, IWPFSettingsV2, IReusable, ILimitedUIWidth
	{
		#region IMainMenu

		public string IconName { get { return "Usb"; } }

		public System.Windows.Media.ImageSource PictureIcon
		{
			get { return TaltaZa.Extensions.Images.ToIcon(SimHub.Plugins.Resources.PluginIcons.wind); }
		}

		public string LeftMenuTitle { get; }

		#endregion IMainMenu

		private SimHub.Plugins.PluginManager _PluginManager;

		/// <summary>
		/// Gets or sets the plugin manager.
		/// </summary>
		/// <value>
		/// The plugin manager.
		/// </value>
		public PluginManager PluginManager
		{
			get { return this._PluginManager; }
			set
			{
				// Equality guard keeps the change notifications from firing when the same manager
				// is assigned again.
				if (Equals(this._PluginManager, value)) { return; }
				this._PluginManager = value;
				// SettingsFileName is derived from the plugin manager, so bindings on it must
				// refresh whenever the manager changes.
				this.RaisePropertyChanged(nameof(this.SettingsFileName));
				this.RaisePropertyChanged(nameof(this.PluginManager));
			}
		}

		/// <summary>
		/// Gets the priority load.
		/// </summary>
		/// <value>
		/// The priority.
		/// </value>
		public int Priority {  get { return 4; } }

		/// <summary>
		/// Gets the settings file name.
		/// </summary>
		/// <value>
		/// The settings file name.
		/// </value>
		public string SettingsFileName { get { return this.PluginManager.GetCommonStoragePath("WindSettings.json"); } }

		#region Helpers
		/// <summary>
		/// Typed view of Settings; the cast fails if Settings holds any other WindSettingsBase
		/// subtype.
		/// </summary>
		protected SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettings<
			SimHub.Plugins.DataPlugins.ShakeItWind.Settings.OutputSettings> PluginSettings
		{
			get { return (SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettings<
				SimHub.Plugins.DataPlugins.ShakeItWind.Settings.OutputSettings>) this.Settings; }
		}
		#endregion
		#region IWPFSettings
		/// <summary>
		/// Finalizes any ressources
		/// </summary>
		public void FinalizePlugin()
		{
			foreach (SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.OutputBase output in this.PluginSettings.OutputSettings.Outputs)
			{
				output.FinalizeOutput();
			}
		}

		/// <summary>
		/// Gets the WPF settings control.
		/// </summary>
		/// <param name="pluginManager">The plugin manager.</param>
		public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
		{
			return new SimHub.Plugins.DataPlugins.ShakeItWind.UI.WindMainSettings() { WindSettingsBase = this.Settings };
		}
		#endregion

		#region IPlugin Membres

		/// <summary>
		/// Called at plugin manager loading
		/// Called when the plugin manager is started, or when a plugin is enabled from the user interface.
		/// </summary>
		/// <param name="pluginManager">The plugin manager</param>
		public override void Init(PluginManager pluginManager)
		{
			// Settings are loaded only once, so re-enabling the plugin keeps the in-memory
			// settings instead of rereading the file.
			if (this.Settings == null) { this.LoadSettings(); }
			// Actions and properties are registered before base.Init creates the status timer;
			// DataUpdate needs that timer, so base.Init must still run.
			this.CreateActions(pluginManager);
			this.CreateProperties(pluginManager);
			base.Init(pluginManager);
		}

		/// <summary>
		/// Saves the settings.
		/// </summary>
		public void SaveSettings()
		{
			if (this.SettingsFileName != null)
			{
				// Only writes when a file name is available; nothing is persisted otherwise.
				this.Settings.ToJsonFileWithVersionning(this.SettingsFileName);
			}
		}

		#endregion IPlugin Membres

		#region Actions/events/properties
		/// <summary>
		/// Registers mute and gain actions for one wind mode under the given prefix. The settings
		/// are fetched through a delegate at run time so that a profile switch is followed. The
		/// message argument is not used here.
		/// </summary>
		private static void CreateActions(
			PluginManager pm, 
			System.Func<Settings.IWindSettings> ws,
			PluginMessage message,
			string prefix
			)
		{
			// Three-way action: the first handler disables, the second enables and the third
			// toggles the mode.
			pm.AddAction<ShakeItWindPlugin>($"{prefix}.MuteToggle",
				false,
				(p, s) => ws().Disable(),
				(p, s) => ws().Enable(),
				(p, s) => ws().ToggleActivation());
			pm.AddAction<ShakeItWindPlugin>($"{prefix}.IncreaseGain", (p, s) => ws().IncreaseGain());
			pm.AddAction<ShakeItWindPlugin>($"{prefix}.DecreaseGain", (p, s) => ws().DecreaseGain());
		}

		/// <summary>
		/// Publishes the gain, the enabled flag as 1 or 0, and the three output levels of one mode,
		/// with every property name starting with the prefix. The settings are fetched through a
		/// delegate at run time so that a profile switch is followed.
		/// </summary>
		private void AttachModeDelegates(
			PluginManager pluginManager, string prefix,
			System.Func<Settings.IWindSettings> settings)
		{
			pluginManager.AttachDelegate<double>($"{prefix}Gain", typeof(ShakeItWindPlugin), () => settings().GetGain());
			pluginManager.AttachDelegate<int>($"{prefix}IsEnabled", typeof(ShakeItWindPlugin), () => settings().IsEnabled ? 1 : 0);
			pluginManager.AttachDelegate<double>($"{prefix}OutputLeft", typeof(ShakeItWindPlugin), () => settings().OutputStatus.Left);
			pluginManager.AttachDelegate<double>($"{prefix}OutputCenter", typeof(ShakeItWindPlugin), () => settings().OutputStatus.Center);
			pluginManager.AttachDelegate<double>($"{prefix}OutputRight", typeof(ShakeItWindPlugin), () => settings().OutputStatus.Right);
		}
		protected override void CloseDevices()
		{
			foreach (var output in this.PluginSettings.OutputSettings.Outputs)
			{
				output.FinalizeOutput();
			}
		}

		/// <summary>
		/// Create the actions for this plugin
		/// </summary>
		/// <param name="pluginManager">The plugin manager</param>
		private void CreateActions(PluginManager pluginManager)
		{
			// The plugin messages are stored on the settings before the actions that use them are
			// registered.
			this.Settings.StaticWindMessage = pluginManager.AddPluginMessage("Idle wind");
			this.Settings.DynamicWindMessage = pluginManager.AddPluginMessage("Speed based wind");
			this.Settings.PluginWindMessage = pluginManager.AddPluginMessage("Wind");

			CreateActions(pluginManager, () => this.Settings.CurrentProfile.StaticWindSettings, this.Settings.StaticWindMessage, "StaticWind");
			CreateActions(pluginManager, () => this.Settings.CurrentProfile.DynamicWindSettings, this.Settings.DynamicWindMessage, "DynamicWind");

			pluginManager.AddAction<ShakeItWindPlugin>("Wind.WindMuteToggle",
				false, 
				(p, s) => this.Settings.Disable(),
				(p, s) => this.Settings.Enable(),
				(p, s) => this.Settings.ToggleActivation());
			pluginManager.AddAction<ShakeItWindPlugin>("Wind.CurrentModeMuteToggle",
				false, 
				(p, s) => this.GetCurrentSetting().Disable(),
				(p, s) => this.GetCurrentSetting().Enable(),
				(p, s) => this.GetCurrentSetting().ToggleActivation());
			pluginManager.AddAction<ShakeItWindPlugin>("Wind.IncreaseCurrentModeGain", (p, s) => this.GetCurrentSetting()?.IncreaseGain());
			pluginManager.AddAction<ShakeItWindPlugin>("Wind.DecreaseCurrentModeGain", (p, s) => this.GetCurrentSetting()?.DecreaseGain());
		}

		/// <summary>
		/// Creates the properties.
		/// </summary>
		/// <param name="pluginManager">The plugin manager.</param>
		private void CreateProperties(PluginManager pluginManager)
		{
			this.AttachModeDelegates(pluginManager, "Static", () => this.Settings.CurrentProfile.StaticWindSettings);
			this.AttachModeDelegates(pluginManager, "Dynamic", () => this.Settings.CurrentProfile.DynamicWindSettings);

			pluginManager.AttachDelegate<bool>("IsEnabled", typeof(ShakeItWindPlugin), () => this.Settings.IsEnabled);
			// Reports "Dynamic" for any setting whose type is not exactly StaticWindSettings.
			pluginManager.AttachDelegate<string>("ActiveMode", typeof(ShakeItWindPlugin),
				() => this.GetCurrentSetting().GetType() == typeof(SimHub.Plugins.DataPlugins.ShakeItWind.Settings.StaticWindSettings) ? "Static" : "Dynamic");
			pluginManager.AttachDelegate<double>("ActiveModeGain", typeof(ShakeItWindPlugin), () => this.GetCurrentSetting().GetGain());
			pluginManager.AttachDelegate<bool>("ActiveModeIsEnabled", typeof(ShakeItWindPlugin), () => this.GetCurrentSetting().IsEnabled);
			pluginManager.AttachDelegate<double>("OutputLeft", typeof(ShakeItWindPlugin), () => this.Settings.OutputStatus.Left);
			pluginManager.AttachDelegate<double>("OutputCenter", typeof(ShakeItWindPlugin), () => this.Settings.OutputStatus.Center);
			pluginManager.AttachDelegate<double>("OutputRight", typeof(ShakeItWindPlugin), () => this.Settings.OutputStatus.Right);
		}
		#endregion Actions/events/properties

		/// <summary>
		/// Load settings from the settings file
		/// </summary>
		private void LoadSettings()
		{
			try
			{
				// The 5 is passed to the versioned JSON reader; a missing or unreadable file falls
				// back to new default settings.
				this.Settings = JsonExtensions.FromJsonFileWithVersionning<SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettings<
					SimHub.Plugins.DataPlugins.ShakeItWind.Settings.OutputSettings>>(this.SettingsFileName, 5);
				if (this.Settings == null) { this.Settings = new
					 SimHub.Plugins.DataPlugins.ShakeItWind.Settings.WindSettings<
						SimHub.Plugins.DataPlugins.ShakeItWind.Settings.OutputSettings>(); }
					// Creates a default profile when none exist, so CurrentProfile has something
					// to point to.
					this.InitSettings();
				this.Settings.Init();
			}
			catch (Exception ex)
			{
				// Any load failure is only logged, which can leave Settings null and makes later
				// Init steps throw.
				Logging.Current.Error(ex.ToString());
			}
		}
		protected override void SendToDevices()
		{
			foreach (var output in this.PluginSettings.OutputSettings.Outputs)
			{
				// Disabled outputs are finalized on every update instead of simply being skipped.
				if (output.IsEnabled)
				{
					output.Send(this.Settings.OutputStatus);
				}
				else
				{
					output.FinalizeOutput();
				}
			}
		}
	}
}
