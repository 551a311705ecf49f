/*
 * Settings for pad-style outputs, holding a connection flag and an error text that a
 * VibrationPadStatus bound to this object displays. The ForceFeel and both GameTrix outputs write
 * Connected on every Apply. The ForceFeel output also sets and clears ErrorMessage.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class PadChannelSettings : VibrationChannelSettings
    {
        private bool connected;

        private string errorMessage;

        public PadChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce) : base(outputId, maxChannels, deviceType, threshold, minimumForce)
        {
        }

        /// <summary>
        /// Runtime state, not saved; writing the same value raises no event.
        /// </summary>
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

        [JsonIgnore]
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                // Ordinal comparison treats two nulls as equal, so clearing an already empty
                // message on every frame raises nothing.
                if (string.Equals(this.errorMessage, value, global::System.StringComparison.Ordinal))
                {
                    return;
                }
                this.errorMessage = value;
                this.RaisePropertyChanged(PropertyNames.ErrorMessage);
            }
        }

        /// <summary>
        /// A new control is built on every read.
        /// </summary>
        public override global::System.Windows.Controls.UserControl StatusControl => new global::SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration.VibrationPadStatus
        {
            DataContext = this
        };
    }
}
