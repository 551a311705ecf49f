/*
 * Settings shared by Simagic haptic outputs: an error text, a connection flag and an inversion
 * switch. SimagicHapticVibrationOutput reads the switch on every Apply to decide which axis state
 * goes with which motor. This base never inverts; SimagicP1000ChannelSettings overrides IsInverted
 * with a user setting.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class SimagicChannelSettings : VibrationChannelSettings
    {
        private string errorMessage;

        private bool connected;

        public SimagicChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce) : base(outputId, maxChannels, deviceType, threshold, minimumForce)
        {
        }

        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                // Equal texts, including two nulls, raise no change event, so the per-frame null
                // write stays quiet.
                if (string.Equals(this.errorMessage, value, global::System.StringComparison.Ordinal))
                {
                    return;
                }
                this.errorMessage = value;
                this.RaisePropertyChanged(PropertyNames.ErrorMessage);
            }
        }

        [JsonIgnore]
        public bool Connected
        {
            get
            {
                return this.connected;
            }
            set
            {
                if (this.connected == value)
                {
                    return;
                }
                this.connected = value;
                this.RaisePropertyChanged(PropertyNames.Connected);
            }
        }

        public override global::System.Windows.Controls.UserControl StatusControl => new global::SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration.VibrationPadStatus
        {
            DataContext = this
        };

        /// <summary>
        /// With false, motor i stays paired with axis i in the haptic output.
        /// </summary>
        internal virtual bool IsInverted => false;
    }
}
