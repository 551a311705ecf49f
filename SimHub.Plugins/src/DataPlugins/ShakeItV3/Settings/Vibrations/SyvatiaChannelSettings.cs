/*
 * Adds an error message and a connection flag for Syvatia devices to the shared vibration channel
 * settings, and supplies a status control bound to these settings. Both setters raise a
 * notification only on a real change. Connected is left out of JSON, but ErrorMessage is not.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration;
using System.Windows.Controls;
using System.Media;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    /// <summary>
    /// Channel settings specific to Syvatia Vibration devices.
    /// </summary>
    public class SyvatiaChannelSettings : VibrationChannelSettings
    {
        private string _errorMessage;
        private bool _connected;

        /// <inheritdoc />
        public SyvatiaChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce) : base(outputId, maxChannels, deviceType, threshold, minimumForce) { }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                // The static string.Equals accepts null on either side, so null and non-null
                // values compare without throwing.
                if (string.Equals(_errorMessage, value)) return;
                _errorMessage = value;
                RaisePropertyChanged();
            }
        }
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
        /// A new control is built on each read, with its DataContext set to these settings.
        /// </summary>
        public override UserControl StatusControl => new VibrationPadStatus { DataContext= this };
        /// <summary>
        /// Defaults to false, and derived settings can override it.
        /// </summary>
        internal virtual bool IsInverted => false;
    }
}
