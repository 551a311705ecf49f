/*
 * Drives a USB LED gear indicator through a SymProjectsLedGearManager. On each game data update,
 * while the device should run, it sends the current gear and the brightness preset to the manager,
 * and blanks the gear to blink it at redline if that setting is on. When the device should not
 * run, it closes the manager instead. The settings live in a single GIMaxSettings object that is
 * read from and written back to JSON.
 */
using System;
using System.Collections.Generic;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.SymProjects.Devices;
using SimHub.Plugins.OutputPlugins.SymProjects.UI;
namespace SimHub.Plugins.OutputPlugins.SymProjects {
    public class GIMaxDevice : DeviceInstance {
        private GIMaxSettings _GIMAXSettings;

        public GIMaxSettings GIMAXSettings {
            get { return _GIMAXSettings; }
            set {
                // Skips the assignment and the change notification when the value is equal to the
                // current one.
                if (Equals(_GIMAXSettings, value)) return;
                _GIMAXSettings = value;
                OnPropertyChanged();
            }
        }
        private readonly SymProjectsLedGearManager SymProjectsLedGearManager = new SymProjectsLedGearManager();

        public override DeviceState GetDeviceState() {
            // Any answer other than true from the manager counts as Scanning.
            return SymProjectsLedGearManager?.IsConnected() == true ? DeviceState.Connected : DeviceState.Scanning;
        }

        public override void DataUpdate(PluginManager pluginManager, ref GameData data) {
            if (ShouldBeRunning()) {
                // Shows "N" when there is no current game data or it has no gear.
                var gearToDisplay = data.NewData?.Gear ?? "N";
                // Blanks the gear for the first 200 ms of every 400 ms window while the redline
                // flag is nonzero. For example, 12,345,150 ms gives a remainder of 350, so the
                // gear is shown.
                if (GIMAXSettings.BlinkOnRedline && ((data.NewData?.CarSettings_RPMRedLineReached ?? 0) != 0 &&
                                                     DateTime.Now.TimeOfDay.TotalMilliseconds % 400 < 200)) {
                    gearToDisplay = " ";
                }

                SymProjectsLedGearManager.Display(new SymProjectsLedGearManagerGearCommand() {
                    Brightness = GIMAXSettings.BrightnessPreset.Brightness,
                    Gear = gearToDisplay
                });
            }
            else {
                // Closes the connection while the device is disabled, and reopens it through
                // Display once the device runs again.
                SymProjectsLedGearManager.Close();
            }
        }

        public override void End() {
            SymProjectsLedGearManager.Dispose();
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions() {
            yield break;
        }

        public override JToken GetSettings(bool forTemplate) {
            return JToken.FromObject(GIMAXSettings);
        }

        public override IEnumerable<DeviceSettingControl> GetSettingsControls() {
            yield return new DeviceSettingControl(new GIMaxSettingsUI { DataContext = GIMAXSettings }, 0,
                "Gear indicator");
        }

        public override void SetSettings(JToken settings, bool isDefault) {
            // Replaces the whole settings object, which also raises a property change.
            GIMAXSettings = settings.ToObject<GIMaxSettings>();
        }

        public override void LoadDefaultSettings() {
            GIMAXSettings = new GIMaxSettings();
        }
    }
}
