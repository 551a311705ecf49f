/*
 * Extends the settings with gain and mute button actions. It holds a controls object wired back to
 * this settings instance and appends that object's three actions after the base actions.
 */
using PropertyChanged;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    public class ShakeItDeviceSettings<T> : ShakeItSettings<T> where T : IOutputManager
    {
        public ShakeItDeviceControlsSettings DeviceControlsSettings { get; } = new ShakeItDeviceControlsSettings();

        public ShakeItDeviceSettings()
        {
            // Replaces the initializer's instance with one whose Settings points back at this
            // object, so the gain and mute actions change these settings.
            DeviceControlsSettings = new ShakeItDeviceControlsSettings() { Settings = this };
        }

        public override bool ShowConfigurationInformations => false;

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            // Base actions come first, followed by increment, decrement and mute.
            return base.GetDynamicButtonActions()
                .Concat(DeviceControlsSettings.GetDynamicButtonActions());
        }
    }
}
