using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace SimHub.Plugins.DataPlugins.ShakeItWind
{
	/// <summary>
	/// Main class for the plugin that is responsible for interfacing with the device.
	/// Handles activation/deactivatio lifecycle.
	/// </summary>
	public abstract class WindBase : INotifyPropertyChanged
	{
		/// <summary>
		/// Created in Init; DataUpdate and End dereference it, so Init must run first.
		/// </summary>
		private DispatcherTimer statusUpdateTimer;
		/// <summary>
		/// True when the speed-based mode drove the last update, false for idle or inactive.
		/// </summary>
		private bool lastMode;
		private Settings.WindSettingsBase settings;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Send the data to the devices.
		/// </summary>
		protected abstract void SendToDevices();

		/// <summary>
		/// Stop all outputs
		/// </summary>
		protected abstract void CloseDevices();

		/// <summary>
		/// Callback used to fetch real time data from this
		/// </summary>
		public object GetDeviceStatus()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			this.AddModeDelegates(result, "Static", this.Settings.CurrentProfile.StaticWindSettings);
			this.AddModeDelegates(result, "Dynamic", this.Settings.CurrentProfile.DynamicWindSettings);
			result.Add("IsEnabled", this.Settings.IsEnabled);
			// Must stay consistent with the ActiveMode property registered by the plugin.
			result.Add("ActiveMode", this.GetCurrentSetting().GetType() == typeof(SimHub.Plugins.DataPlugins.ShakeItWind.Settings.StaticWindSettings) ? "Static" : "Dynamic");
			result.Add("ActiveModeGain", GetCurrentSetting().GetGain());
			result.Add("ActiveModeIsEnabled", this.GetCurrentSetting().IsEnabled);
			result.Add("OutputLeft", this.Settings.OutputStatus.Left);
			result.Add("OutputCenter", this.Settings.OutputStatus.Center);
			result.Add("OutputRight", this.Settings.OutputStatus.Right);
			return result;
		}

		private void AddModeDelegates(
			Dictionary<string, object> target, 
			string prefix,
			Settings.IWindSettings settings)
		{
			// Dictionary.Add throws on duplicate keys, so the prefixes passed in must differ.
			target.Add($"{prefix}Gain", settings.GetGain());
			target.Add($"{prefix}IsEnabled", settings.IsEnabled ? 1 : 0);
			target.Add($"{prefix}OutputLeft", settings.OutputStatus.Left);
			target.Add($"{prefix}OutputCenter", settings.OutputStatus.Center);
			target.Add($"{prefix}OutputRight", settings.OutputStatus.Right);
		}

		public void InitSettings()
		{
			// Added with false as its second argument; the meaning of that flag is defined in
			// AddProfile.
			if (this.Settings.Profiles.Count == 0)
			{
				this.Settings.AddProfile(new Settings.WindProfile()
				{
					Name = "Default profile"
				}, false);
			}
		}

		/// <summary>
		/// Update relevant data for wind output
		/// </summary>
		private void UpdateEffects(GameData gameData, Settings.IWindSettings activeEffect, Settings.IWindSettings idleEffect)
		{
			// The active mode is updated and then the idle mode is silenced, so only one mode
			// contributes its own levels to the global output.
			activeEffect.Update(gameData, this.Settings.CorrectionSettings);
			activeEffect.IsActive = true;
			idleEffect.IsActive = false;
			idleEffect.OutputStatus.Reset();
		}


		#region Properties

		/// <summary>
		/// Timer used to update the display during testing
		/// </summary>
		public DispatcherTimer StatusUpdateTimer
		{
			get { return this.statusUpdateTimer; }
			private set
			{
				if (Equals(this.statusUpdateTimer, value)) { return; }
				this.statusUpdateTimer = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Settings used to define wind activation
		/// </summary>
		public Settings.WindSettingsBase Settings
		{
			get { return this.settings; }
			set
			{
				if (Equals(this.settings, value)) { return; }
				this.settings = value;
				this.OnSettingsChanged();
				this.RaisePropertyChanged();
			}
		}

		public virtual bool ShowEnableToggle { get { return true; } }

		#endregion Properties

		/// <summary>
		/// Event handler for when the settings property is changed
		/// </summary>
		public void OnSettingsChanged()
		{
			this.Settings.Owner = this;
		}

		/// <summary>
		/// Call back used to react to game connection status
		/// </summary>
		public void DataUpdate(PluginManager pluginManager, ref GameData data)
		{
			// Safety net for settings whose profile list was emptied after load; the profile is
			// added without going through AddProfile.
			if (this.Settings.Profiles.Count == 0)
			{
				this.Settings.Profiles.Add(new Settings.WindProfile()
				{
					Name = "Default profile"
				});
			}
			var gameData = data;
			var currentProfile = this.Settings.CurrentProfile;
			if (currentProfile != null && this.Settings.IsEnabled)
			{
				// A paused game counts as not racing, so the idle wind blows.
				var race = data.GameRunning && !data.GamePaused;
				// Idle wind also runs during a race when the speed mode is off and the idle mode
				// is allowed in race.
				if (!race || race && (!currentProfile.DynamicWindSettings.IsEnabled && currentProfile.StaticWindSettings.EnableInRace))
				{
					this.UpdateEffects(gameData, 
						currentProfile.StaticWindSettings,
						currentProfile.DynamicWindSettings);
					this.lastMode = false;
				}
				else
				{
					this.UpdateEffects(gameData, 
						currentProfile.DynamicWindSettings,
						currentProfile.StaticWindSettings);
					this.lastMode = true;
				}

				this.ExtractGlobalOutput(currentProfile);
				this.SendToDevices();
				// The display timer runs only while output is live and is stopped on the inactive
				// path.
				if (!StatusUpdateTimer.IsEnabled)
				{
					StatusUpdateTimer.Start();
				}
			}
			else
			{
				this.lastMode = false;
				// This branch is also reached when currentProfile is null; only the global output
				// is reset in that case.
				if (currentProfile != null)
				{
					ResetAllOutputs(currentProfile);
				}
				else
				{
					this.Settings.OutputStatus.Reset();
				}

				this.CloseDevices();
				if (StatusUpdateTimer.IsEnabled)
				{
					StatusUpdateTimer.Stop();
				}
			}
		}

		private void ResetAllOutputs(Settings.WindProfile profile)
		{
			profile.DynamicWindSettings.OutputStatus.Reset();
			profile.StaticWindSettings.OutputStatus.Reset();
			profile.StaticWindSettings.IsActive = false;
			profile.DynamicWindSettings.IsActive = false;
			this.Settings.OutputStatus.Reset();
			// Repeated reset; a second call has no further effect on the values.
			this.Settings.OutputStatus.Reset();
		}

		/// <summary>
		/// Callback for when the plugin manager shuts down
		/// </summary>
		public virtual void End(PluginManager pluginManager)
		{
			this.StatusUpdateTimer.Tick -= StatusUpdateTimer_Tick;
			this.StatusUpdateTimer.Stop();
		}

		/// <summary>
		/// Use the biggest output for each location, maximum of 100
		/// to avoid overflow on playbacks.
		/// </summary>
		/// <param name="profile"></param>
		private void ExtractGlobalOutput(Settings.WindProfile profile)
		{
			// Takes the largest value per channel, e.g. static Left 40 and dynamic Left 70 give
			// Left 70; CopyFromAndTruncate then applies the cap.
			var res = new Settings.OutputStatusResult();
			res.Left = Math.Max(profile.StaticWindSettings.OutputStatus.Left, profile.DynamicWindSettings.OutputStatus.Left);
			res.Right = Math.Max(profile.StaticWindSettings.OutputStatus.Right, profile.DynamicWindSettings.OutputStatus.Right);
			res.Center = Math.Max(profile.StaticWindSettings.OutputStatus.Center, profile.DynamicWindSettings.OutputStatus.Center);
			this.Settings.OutputStatus.CopyFromAndTruncate(res);
		}

		/// <summary>
		/// Gets the settings of the mode that was last active.
		/// </summary>
		public Settings.IWindSettings GetCurrentSetting()
		{
			// Depends on lastMode, so before the first DataUpdate this always returns the idle
			// settings.
			return this.lastMode ? this.Settings.CurrentProfile.DynamicWindSettings 
				: this.Settings.CurrentProfile.StaticWindSettings;
		}

		private void UpdateDisplayStatus()
		{
			var profile = this.Settings.CurrentProfile;
			profile?.StaticWindSettings.OutputStatus.UpdateDisplay();
			profile?.DynamicWindSettings.OutputStatus.UpdateDisplay();
			this.Settings.OutputStatus.UpdateDisplay();
		}

		/// <summary>
		/// Registers the game state handlers and creates the status update timer.
		/// </summary>
		public virtual void Init(PluginManager pluginManager)
		{
			// Only the speed-based mode keeps state that is reset when the game state changes or
			// the session restarts.
			pluginManager.GameStateChanged += (x, y) => this.ResetData();
			pluginManager.SessionRestart += x => this.ResetData();
			this.StatusUpdateTimer = new DispatcherTimer();
			// Refreshes the display every 100 ms, ten times per second, independent of the game
			// data rate.
			this.StatusUpdateTimer.Interval = TimeSpan.FromMilliseconds(100);
			this.StatusUpdateTimer.Tick += this.StatusUpdateTimer_Tick;
		}

		private void ResetData()
		{
			var currentProfile = this.Settings.CurrentProfile;
			currentProfile?.DynamicWindSettings.ResetData();
		}

		private void StatusUpdateTimer_Tick(object sender, EventArgs e)
		{
			this.UpdateDisplayStatus();
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
