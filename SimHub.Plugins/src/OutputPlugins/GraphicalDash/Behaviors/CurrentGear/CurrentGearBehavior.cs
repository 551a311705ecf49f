/*
 * Drives a dashboard text element with the current gear from telemetry, with "N" as the default
 * and designer text. When the settings enable it, it also flashes the text colour, the background
 * colour, or both, while the redline flag in the telemetry is above zero. Both colour methods feed
 * the same Blinker instance before reading it. They pass it the flash interval, the redline state
 * and the packet time. The blink state is therefore updated by whichever colour query runs.
 */
using System.Windows.Media;
using GameReaderCommon;
using ACToolsUtilities.UI;
using Newtonsoft.Json;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.CurrentGear
{
    public class CurrentGearBehavior : TextBehaviorBase<CurrentGearBehaviorSettings>
    {
        /// <summary>
        /// This is one blink state shared by the text and background colour queries, and each query
        /// refreshes it from the current packet before reading it.
        /// </summary>
        private Blinker b = new Blinker();

        [JsonIgnore]
        public override System.Windows.Controls.Control EditControl => new CurrentGearBehaviorSettingsEditor
            {DataContext = base.Settings};

        public override string GetActiveText(GameData data)
        {
            return data.NewData.Gear;
        }

        public override string GetDefaultText()
        {
            return "N";
        }

        public override string GetBehaviorName()
        {
            return "Current Gear";
        }

        public override string GetBehaviorCategory()
        {
            return "Telemetry";
        }

        public override bool ControlsText()
        {
            return true;
        }

        public override bool ControlsTextColor()
        {
            return base.Settings.UseTextColorFlash;
        }

        public override Color GetDefaultTextColor()
        {
            return base.Settings.DefaultTextColor;
        }

        public override Color GetActiveTextColor(GameData data)
        {
            // The interval is copied in on every call, so an edited FlashInterval applies on the
            // next query without rebuilding the behavior.
            b.BlinkTime = base.Settings.FlashInterval;
            b.SetStatus(data.NewData.CarSettings_RPMRedLineReached > 0, data.NewData.PacketTime);
            // The flash colour is used only when the flag is above zero and the blinker is not in
            // its blink phase. In every other case the default colour is returned.
            if (data.NewData.CarSettings_RPMRedLineReached > 0 && !b.IsBlink(data.NewData.PacketTime))
            {
                return base.Settings.FlashTextColor;
            }

            return base.Settings.DefaultTextColor;
        }

        public override Color GetDefaultBackgroundColor()
        {
            return base.Settings.DefaultBackgroundColor;
        }

        public override Color GetActiveBackgroundColor(GameData data)
        {
            b.BlinkTime = base.Settings.FlashInterval;
            b.SetStatus(data.NewData.CarSettings_RPMRedLineReached > 0, data.NewData.PacketTime);
            if (data.NewData.CarSettings_RPMRedLineReached > 0 && !b.IsBlink(data.NewData.PacketTime))
            {
                return base.Settings.FlashBackgroundColor;
            }

            return base.Settings.DefaultBackgroundColor;
        }

        public override bool ControlsBackgroundColor()
        {
            return Settings.UseBackgroundFlashColor;
        }

        public override string GetDesignerText()
        {
            return "N";
        }
    }
}
