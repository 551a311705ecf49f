/*
 * Holds the settings and live display state of one vibration output. Twelve VibrationChannelStatus
 * slots are filled by VibrationOutput after each update, through SetLastOutput, and only the first
 * MaxChannels are shown to the UI. VibrationOutput reads Threshold and MinimumForce when it shapes
 * each channel value. Every setter raises its event only on a real change.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    /// <summary>
    /// Holds one channel's last sent value for binding in the UI.
    /// </summary>
    public class VibrationChannelStatus : INotifyPropertyChanged
    {

        private double value;

        public double Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // An unchanged value raises no event, so equal writes on every frame cause no UI
                // refresh.
                if (this.value == value)
                {
                    return;
                }
                this.value = value;
                OnPropertyChanged(PropertyNames.Value);
            }
        }
        public VibrationChannelStatus()
        {
        }

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// The field: target puts NonSerialized on the event's backing field, so serialization does
        /// not carry the subscribers along.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
        #endregion        

    }

    public class VibrationChannelSettings : ChannelSettingsBase
    {

        private bool windAllocated;
        /// <summary>
        /// Runtime only; HSRFanOutput sets it when its output reports at least one fan.
        /// </summary>
        [JsonIgnore]
        public bool WindAllocated
        {
            get
            {
                return this.windAllocated;
            }
            internal set
            {
                if (windAllocated == value)
                {
                    return;
                }
                windAllocated = value;
                RaisePropertyChanged(PropertyNames.WindAllocated);
            }
        }

        private int maxChannels;
        /// <summary>
        /// Also raises ChannelCount, which returns this value. It must not exceed 12, because
        /// ChannelStatus indexes the 12 slots made in the constructor.
        /// </summary>
        public int MaxChannels
        {
            get
            {
                return this.maxChannels;
            }
            set
            {
                if (maxChannels == value)
                {
                    return;
                }
                maxChannels = value;
                RaisePropertyChanged(PropertyNames.ChannelCount);
                RaisePropertyChanged(PropertyNames.MaxChannels);
            }
        }

        private List<VibrationChannelStatus> _channelStatus = new List<VibrationChannelStatus>();

        public VibrationChannelSettings(string outputId, int maxChannels, DeviceType deviceType, int threshold, int minimumForce)
        {
            this.DeviceType = deviceType;
            this.Threshold = threshold;
            this.MinimumForce = minimumForce;
            this.MaxChannels = maxChannels;
            this.OutputId = outputId;
            // Each effect has its own motors map (the custom map screen), saved with the settings.
            this.Mode = ChannelsMode.Custom;
            // There are twelve slots whatever maxChannels is, so SetLastOutput can record every
            // computed channel even when fewer are shown.
            for (int i = 0; i < 12; i++)
            {
                _channelStatus.Add(new VibrationChannelStatus());
            }
        }

        #region State
        [JsonIgnore]
        public IEnumerable<VibrationChannelStatus> ChannelStatus
        {
            get
            {
                // Example: with MaxChannels 4, the UI sees slots 0 to 3 while slots 4 to 11 are
                // still updated.
                for (int i = 0; i < MaxChannels; i++)
                {
                    yield return _channelStatus[i];
                }
            }
        }

        public void SetLastOutput(int index, double value)
        {
            // index must be 0 to 11; any other value throws from the list.
            _channelStatus[index].Value = value;
        }
        #endregion

        #region Static info
        public override DeviceType DeviceType { get; }

        public override int ChannelCount => MaxChannels;

        [JsonIgnore]
        public override UserControl StatusControl => null;

        public override bool IsEnabled => base.IsEnabled;
        #endregion

        #region Status
        private int minimumForce;
        /// <summary>
        /// VibrationOutput lifts every nonzero channel value onto this floor; ComputeOutputs does
        /// the rescaling.
        /// </summary>
        public int MinimumForce
        {
            get
            {
                return this.minimumForce;
            }
            set
            {
                if (minimumForce == value)
                {
                    return;
                }
                minimumForce = value;
                RaisePropertyChanged(PropertyNames.MinimumForce);
            }
        }

        private int threshold;
        /// <summary>
        /// Channel values below this are cut to zero before the minimum-force rescale.
        /// </summary>
        public int Threshold
        {
            get
            {
                return this.threshold;
            }
            set
            {
                if (threshold == value)
                {
                    return;
                }
                threshold = value;
                RaisePropertyChanged(PropertyNames.Threshold);
            }
        }
        #endregion

        #region Settings
        private System.Windows.Controls.UserControl _SettingsControl;

        [JsonIgnore]
        public override global::System.Windows.Controls.UserControl SettingsControl
        {
            get
            {
                // When disabled, null is returned, but any cached control is kept for later reuse.
                if (this.IsEnabled)
                {
                    if (this._SettingsControl == null)
                    {
                        this._SettingsControl = new global::SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio.CustomChannelMap
                        {
                            DataContext = this
                        };
                    }
                    return this._SettingsControl;
                }
                return null;
            }
        }
        #endregion

        #region Icon
        /// <summary>
        /// Holds the image that Icon returns; it is null until something assigns it.
        /// </summary>
        [JsonIgnore]
        internal BitmapSource _Icon;

        [JsonIgnore]
        public override BitmapSource Icon => _Icon;
        #endregion
    }
}
