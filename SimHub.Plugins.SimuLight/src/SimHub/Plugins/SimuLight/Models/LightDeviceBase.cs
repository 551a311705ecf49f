/*
 * Base for light devices: holds the shared, change-notifying device settings and links them to the
 * current area profile. Assigning AreaProfile runs ProfileChanged, which pulls this device's
 * enabled state from the profile by Id. Changing IsEnabled then writes it back into that profile's
 * DeviceActivations and raises OnIsEnabledChanged. Subclasses supply the areas, color output, stop
 * and dispose logic, and use RaiseAllAreasChanged to announce area changes on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule;
using SimHub.Plugins.SimuLight.AreasProfiles;
using SimHub.Plugins.SimuLight.Core.Colors;
using TaltaZa.Extensions;

namespace SimHub.Plugins.SimuLight.Models
{
    public abstract class LightDeviceBase : ILightDevice, IAbstractSerialize, IDisposable, INotifyPropertyChanged
    {
        private AreaProfile? _areaProfile;
        private string? _description;
        /// <summary>
        /// Every instance starts with a fresh Guid; the JsonProperty private setter lets
        /// deserialization restore the saved one, which keys this device in the profile
        /// dictionaries.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private bool _isConnected;
        private bool _isEnabled = true;
        private string? _name;
        /// <summary>
        /// Defaults to 100; the setter stores any value as given.
        /// </summary>
        private double _relativeBrightness = 100;
        private bool _supportsWhite = true;
        private bool _useWhite;

        [JsonIgnore]
        public abstract IList<CaptureArea> AllAreas { get; }

        [JsonIgnore]
        public abstract IList<CaptureAreaGroup> AreasGroups { get; }

        public AreaProfile? AreaProfile
        {
            get => _areaProfile;
            set
            {
                // Skipping equal assignments keeps ProfileChanged from re-running; the field is
                // set before ProfileChanged so that it reads the new profile.
                if (Equals(_areaProfile, value))
                {
                    return;
                }

                _areaProfile = value;
                ProfileChanged();
                OnPropertyChanged();
            }
        }

        public virtual string? Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty]
        public Guid Id
        {
            get => _id;
            private set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged();
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected == value)
                {
                    return;
                }

                _isConnected = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty]
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                // The field is updated before IsEnabledChanged so the value written into the
                // profile is the new one.
                _isEnabled = value;
                IsEnabledChanged();
                OnPropertyChanged();
            }
        }

        public virtual string? Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                // OnNameChanged runs before the notification, letting subclasses refresh derived
                // names first.
                OnNameChanged();
                OnPropertyChanged();
            }
        }

        protected virtual void OnNameChanged() { }

        public double RelativeBrightness
        {
            get => _relativeBrightness;
            set
            {
                if (_relativeBrightness == value)
                {
                    return;
                }

                _relativeBrightness = value;
                OnPropertyChanged();
            }
        }

        public bool SupportsWhite
        {
            get => _supportsWhite;
            protected set
            {
                if (_supportsWhite == value)
                {
                    return;
                }

                _supportsWhite = value;
                OnPropertyChanged();
            }
        }

        public string TypeName => GetType().Name;

        public bool UseWhite
        {
            get => _useWhite;
            set
            {
                if (_useWhite == value)
                {
                    return;
                }

                _useWhite = value;
                OnPropertyChanged();
            }
        }

        public ColorCorrectionSettings ColorCorrectionSettings { get; } = new();

        #region Events

        public event EventHandler? AllAreasChanged;

        /// <summary>
        ///     Dispose Device Connections
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Mirrors the enabled state into the profile under this device's Id, then notifies
        /// OnIsEnabledChanged listeners; with no profile only the event fires.
        /// </summary>
        protected void IsEnabledChanged()
        {
            if (AreaProfile is not null)
            {
                AreaProfile.DeviceActivations[Id] = IsEnabled;
            }

            OnIsEnabledChanged?.Invoke(this, new EventArgs());
        }

        public virtual void DeviceEnabledChanged(ILightDevice device) { }

        public event EventHandler? OnIsEnabledChanged;

        /// <summary>
        /// Reads this device's activation from the profile via GetOrAdd, with the current IsEnabled
        /// as the factory. Assigning it to IsEnabled re-enters IsEnabledChanged only when the value
        /// differs, which writes that same value back.
        /// </summary>
        public virtual void ProfileChanged()
        {
            if (AreaProfile is not null)
            {
                IsEnabled = AreaProfile.DeviceActivations.GetOrAdd(Id, () => IsEnabled, false);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaiseAllAreasChanged()
        {
            // Queued asynchronously on the WPF application dispatcher, so handlers run later on
            // the UI thread; this needs Application.Current to exist.
            System.Windows.Application.Current.Dispatcher.InvokeAsync( () => AllAreasChanged?.Invoke(this, new EventArgs()));
        }

        /// <summary>
        /// Virtual overload through which RaisePropertyChanged(string) routes, so subclasses can
        /// alter it; OnPropertyChanged invokes the event directly instead.
        /// </summary>
        protected virtual void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(string propertyName) => RaisePropertyChanged(this, propertyName);

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract void SetColors(IList<ColorResult> colors);

        public abstract void Stop();

        [JsonIgnore]
        public virtual Control? ExtraSettings { get; } = null;
        
        #endregion
    }
}
