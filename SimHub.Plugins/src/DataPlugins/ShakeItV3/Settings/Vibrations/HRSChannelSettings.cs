/*
 * Settings for an output whose live connection state is shown by a VibrationPadStatus control
 * bound to this object; HSRFanOutput writes Connected on every Apply.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class HRSChannelSettings : VibrationChannelSettings
    {
        private bool connected;

        public HRSChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce) : base(outputId, maxChannels, deviceType, threshold, minimumForce)
        {
        }

        /// <summary>
        /// Runtime state only, kept out of saved JSON; writing the current value raises no change
        /// event.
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
                if (connected == value)
                {
                    return;
                }
                connected = value;
                RaisePropertyChanged(PropertyNames.Connected);
            }
        }

        /// <summary>
        /// A new control is built on every read, each bound to this object.
        /// </summary>
        public override global::System.Windows.Controls.UserControl StatusControl => new global::SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration.VibrationPadStatus
        {
            DataContext = this
        };
    }
}
