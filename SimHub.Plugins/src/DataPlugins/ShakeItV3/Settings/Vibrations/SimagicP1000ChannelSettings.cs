/*
 * Channel settings for the P1000 output. They add a user Inverted switch, edited through a
 * P1000Options control, and pass it through IsInverted to the motor-to-axis pairing in
 * SimagicHapticVibrationOutput.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class SimagicP1000ChannelSettings : SimagicChannelSettings
    {
        private bool inverted;

        public SimagicP1000ChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce) : base(outputId, maxChannels, deviceType, threshold, minimumForce)
        {
        }

        public bool Inverted
        {
            get
            {
                return this.inverted;
            }
            set
            {
                if (inverted == value)
                {
                    return;
                }
                inverted = value;
                // Both names are raised because IsInverted returns Inverted, and bindings may
                // watch either one.
                RaisePropertyChanged(PropertyNames.IsInverted);
                RaisePropertyChanged(PropertyNames.Inverted);
            }
        }

        /// <summary>
        /// A new options control is built on every read.
        /// </summary>
        [JsonIgnore]
        public override global::System.Windows.Controls.UserControl ExtraChannelsSettings => new global::SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration.P1000Options
        {
            Settings = this
        };

        internal override bool IsInverted
        {
            get
            {
                return Inverted;
            }
        }
    }
}
