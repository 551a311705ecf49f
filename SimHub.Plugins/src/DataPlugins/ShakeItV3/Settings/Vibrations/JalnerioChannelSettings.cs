/*
 * Adds a connection flag to the shared vibration channel settings and supplies a status control
 * bound to these settings.
 */
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    /// <summary>
    /// Channel settings specific to Vibration devices.
    /// </summary>
    public class JalnerioChannelSettings : VibrationChannelSettings
    {
        private bool _connected;

        /// <inheritdoc />
        public JalnerioChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce) : base(outputId, maxChannels, deviceType, threshold, minimumForce) { }

        /// <summary>
        /// This is run-time state and is not saved to JSON. The output updates it after each send,
        /// and a notification is raised only when the value changes.
        /// </summary>
        [JsonIgnore]
        public bool Connected
        {
            get => _connected;
            set
            {
                if (_connected == value) return;
                _connected = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// A new control is built on each read, with its DataContext set to these settings so that
        /// it can bind to Connected.
        /// </summary>
        public override UserControl StatusControl => new VibrationPadStatus { DataContext= this };
    }
}
