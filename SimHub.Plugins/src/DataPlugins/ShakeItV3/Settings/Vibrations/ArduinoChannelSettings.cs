/*
 * Keeps run-time status for an Arduino vibration output on top of the shared vibration channel
 * settings: the number of connected motors, the channel numbers already in use, and whether the
 * serial dash plugin is missing. The output writes these values on every apply call. Each setter
 * returns early on an unchanged value, so bound UI is notified only when something actually
 * changes. ConnectedMotors, ChannelsAlreadyInUse and HasConnectedMotors are left out of JSON;
 * ArduinoPluginDisabled is not.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.OutputPlugins.Dash;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    /// <summary>
    /// Channel settings specific to Arduino Vibration devices.
    /// </summary>
    public class ArduinoChannelSettings : VibrationChannelSettings
    {
        private int _connectedMotors;

        private string _channelsAlreadyInUse;
        private bool _arduinoPluginDisabled;

        /// <inheritdoc />
        public ArduinoChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce) : base(outputId, maxChannels, deviceType, threshold, minimumForce)
        {
        }

        /// <summary>
        /// Connected motors count for this ArduinoDevice.
        /// </summary>
        [JsonIgnore]
        public int ConnectedMotors
        {
            get => _connectedMotors;
            set
            {
                // The early return matters because the output sets this value on every apply, and
                // it would otherwise raise notifications each time.
                if (_connectedMotors == value) return;
                _connectedMotors = value;
                // HasConnectedMotors is computed from ConnectedMotors, so it must be notified as
                // well; for example, going from 0 to 2 motors flips it from false to true.
                RaisePropertyChanged(nameof(HasConnectedMotors));
                RaisePropertyChanged(nameof(ConnectedMotors));
            }
        }

        /// <summary>
        /// Channels numbers already in use in profiles defining this ArduinoDevice COM port.
        /// </summary>
        [JsonIgnore]
        public string ChannelsAlreadyInUse
        {
            get => _channelsAlreadyInUse;
            set
            {
                // The static string.Equals accepts null on either side, so clearing the list to
                // null or setting it from null does not throw.
                if (string.Equals(_channelsAlreadyInUse, value)) return;
                _channelsAlreadyInUse = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Helper to simplify XAML binding.
        /// </summary>
        [JsonIgnore] public bool HasConnectedMotors => ConnectedMotors > 0;

        /// <summary>
        /// Each read creates a new status control, and no DataContext is set on it here.
        /// </summary>
        public override System.Windows.Controls.UserControl StatusControl => new ArduinoStatus();

        public bool ArduinoPluginDisabled
        {
            get => _arduinoPluginDisabled;
            // Only code in the same assembly can set this; the Arduino output sets it on each
            // apply.
            internal set
            {
                if (_arduinoPluginDisabled == value) return;
                _arduinoPluginDisabled = value;
                RaisePropertyChanged();
            }
        }
    }
}
