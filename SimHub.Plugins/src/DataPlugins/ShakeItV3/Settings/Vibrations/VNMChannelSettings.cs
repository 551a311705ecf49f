/*
 * Settings for one VNM vibration output. They extend the shared vibration channel settings with an
 * error message and a live connection flag, and both raise change notifications only when the
 * value really changes. A status control is bound to these settings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class VNMChannelSettings : VibrationChannelSettings
    {
        private string errorMessage;
        private bool connected;

        public VNMChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce) : base(outputId, maxChannels, deviceType, threshold, minimumForce)
        {
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                // An ordinal comparison means a message that differs only in letter case still
                // counts as a change and raises the event.
                if (string.Equals(errorMessage, value, StringComparison.Ordinal)) return;
                errorMessage = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ErrorMessage)));
            }
        }

        /// <summary>
        /// The connection state is runtime status only, so it is left out of the saved JSON.
        /// </summary>
        [JsonIgnore]
        public bool Connected
        {
            get => connected;
            set
            {
                if (connected == value) return;
                connected = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Connected)));
            }
        }

        /// <summary>
        /// Each read builds a new VibrationPadStatus whose DataContext is these settings.
        /// </summary>
        public override UserControl StatusControl => new VibrationPadStatus() { DataContext = this };

        /// <summary>
        /// Always false here; subclasses may override it.
        /// </summary>
        internal virtual bool IsInverted => false;
    }
}
