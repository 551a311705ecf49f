/*
 * Vibration settings with only a connection flag, shown through a VibrationPadStatus control bound
 * to this object.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class StandardVibrationChannelSettings : VibrationChannelSettings
    {
        private bool connected;

        public StandardVibrationChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce) : base(outputId, maxChannels, deviceType, threshold, minimumForce)
        {
        }

        /// <summary>
        /// Runtime state kept out of saved JSON; writing the current value raises no event.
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

        /// <summary>
        /// Replaces the base class's null status control with a new pad status control on every
        /// read.
        /// </summary>
        public override global::System.Windows.Controls.UserControl StatusControl => new global::SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration.VibrationPadStatus
        {
            DataContext = this
        };
    }
}
