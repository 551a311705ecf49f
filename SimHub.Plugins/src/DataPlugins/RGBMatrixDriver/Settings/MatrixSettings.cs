/*
 * Holds the RGB matrix driver's profile list together with device choice, rotation, global
 * brightness and runtime state that code in this assembly writes through internal setters. Each
 * setter returns early on an unchanged value and otherwise raises a change notification on this
 * object. Fields marked JsonIgnore are runtime-only and are not saved with the settings. When the
 * current profile changes, every other profile loses its cached matrix results and has its
 * calculation engine reset. InitProfile checks each profile and stamps it with the current
 * DeviceKind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using SimHub.Plugins.BrightnessControl;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.ProfilesCommon;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings
{
    public class MatrixSettings : ProfileSettingsBase<RGBMatrixProfile, MatrixSettings>, IRGBSettings<RGBMatrixProfile, RGBContainerFactory>
    {
        /// <summary>
        /// -1 is the starting value until a setter inside the assembly changes it.
        /// </summary>
        private int _forcedLedCount = -1;

        private string _requestedDeviceId;
        private Func<IEnumerable<string>>? _availableDevicesDelegate;
        private Rotation _rotation;

        /// <summary>
        /// A public field, not a property, so assigning it raises no change notification.
        /// </summary>
        [JsonIgnore] 
        public MultiMatrixResult? LastMatrixResult;

        private DoubleBrightnessPreset? globalBrightnessPreset;
        private List<RGBContainerFactory>? _containerFactories;
        private bool _isRestrictedColorSet;
        private DeviceKind _deviceKind;
        private bool _allowMultipleResults;
        private int _currentResultMatrixCount;
        private RGBMatrixDriver? _driver;
        private Action<Control>? _editHardwareSettings;

        /// <summary>
        /// Passes this object as the sender for every notification raised by the setters below.
        /// </summary>
        private void OnPropertyChangedWithoutRecalculation(string propertyName) => RaisePropertyChanged(this, propertyName);

        public MatrixSettings()
        {
            ProfileSwitchingMode = ProfileSwitchingMode.Last;
        }

        public override void OnCurrentProfileChanged()
        {
            // Only non-current profiles are touched, so the active profile keeps its cached result
            // and engine state.
            foreach (var profile in AvailableProfiles)
            {
                if (CurrentProfile == profile) 
                    continue;
                
                // The profile's own result and each container's result are both cleared, leaving
                // no stale frame behind when that profile becomes current again.
                profile.LastMatrixResult = null;

                foreach (var matrixContainer in profile.GetAllContainers(false))
                    matrixContainer.LastMatrixResult = null;

                profile.NcalcEngine.Reset();
            }
        }
        
        public string? RequestedDeviceId
        {
            get => _requestedDeviceId;
            set
            {
                // Ordinal comparison treats two nulls as equal, so setting null over null raises
                // nothing.
                if (string.Equals(_requestedDeviceId, value, StringComparison.Ordinal))
                    return;

                _requestedDeviceId = value;
                OnPropertyChangedWithoutRecalculation(nameof(RequestedDeviceId));
            }
        }

        [JsonIgnore]
        public Func<IEnumerable<string>>? AvailableDevicesDelegate
        {
            get => _availableDevicesDelegate;
            set
            {
                // Delegates compare by target and method, so assigning a new delegate for the same
                // method on the same object raises no notification.
                if (Equals(_availableDevicesDelegate, value))
                    return;

                _availableDevicesDelegate = value;
                OnPropertyChangedWithoutRecalculation(nameof(AvailableDevicesDelegate));
            }
        }
        
        [JsonIgnore]
        public IEnumerable<KeyValuePair<string, string?>> GetAvailableDevices
        {
            get
            {
                // Each enumeration calls the delegate again; when none is set the list is empty.
                // Otherwise, a delegate returning "A" and "B" yields three pairs: "First
                // available" with a null value, then ("A","A") and ("B","B").
                if (AvailableDevicesDelegate == null) 
                    yield break;
                
                yield return new KeyValuePair<string, string?>("First available", null);
                foreach (var deviceId in AvailableDevicesDelegate())
                    yield return new KeyValuePair<string, string?>(deviceId, deviceId);
            }
        }

        [JsonIgnore]
        public override string FileFilter => "Leds effects profile (*.ledsprofile)|*.ledsprofile";

        [JsonIgnore]
        public IReadOnlyList<KeyValuePair<Rotation, string>> Rotations => RotationHelper.Rotations;

        /// <summary>
        /// Always false.
        /// </summary>
        [JsonIgnore]
        public bool CanRotate => false;

        public Rotation Rotation
        {
            get => _rotation;
            set
            {
                if (_rotation == value)
                    return;

                _rotation = value;
                OnPropertyChangedWithoutRecalculation(nameof(Rotation));
            }
        }

        public double GlobalBrightness
        {
            // Reads and writes through GlobalBrightnessPreset, which creates the preset on first
            // use, so this property never sees a null preset.
            get => GlobalBrightnessPreset.Brightness;
            set
            {
                // An exact double comparison; only a bit-identical value skips the notification.
                if (GlobalBrightness == value)
                    return;

                GlobalBrightnessPreset.Brightness = value;
                OnPropertyChangedWithoutRecalculation(nameof(GlobalBrightness));
            }
        }

        /// <summary>
        /// Creates the preset on first access with the constructor values shown and keeps it in the
        /// field, so later reads return the same instance.
        /// </summary>
        public DoubleBrightnessPreset GlobalBrightnessPreset => globalBrightnessPreset 
                                                                = globalBrightnessPreset 
                                                                  ?? new DoubleBrightnessPreset(100, null, 100);

        [JsonIgnore]
        public List<RGBContainerFactory> ContainerFactories
        {
            get => _containerFactories;
            set
            {
                if (Equals(_containerFactories, value))
                    return;
                
                _containerFactories = value;
                OnPropertyChangedWithoutRecalculation(nameof(ContainerFactories));
            }
        }

        public bool IsRestrictedColorSet
        {
            get => _isRestrictedColorSet;
            // The internal setter lets code outside this assembly read the value but not change
            // it.
            internal set
            {
                if (_isRestrictedColorSet == value)
                    return;

                _isRestrictedColorSet = value;
                OnPropertyChangedWithoutRecalculation(nameof(IsRestrictedColorSet));
            }
        }
        
        public int ForcedLedCount
        {
            get => _forcedLedCount;
            internal set
            {
                if (_forcedLedCount == value)
                    return;

                _forcedLedCount = value;
                OnPropertyChangedWithoutRecalculation(nameof(ForcedLedCount));
            }
        }

        /// <summary>
        /// Read only, extracted from driver object
        /// </summary>
        public DeviceKind DeviceKind
        {
            get => _deviceKind;
            // Assigned from the driver; InitProfile copies this value into each profile.
            internal set
            {
                if (_deviceKind == value)
                    return;

                _deviceKind = value;
                OnPropertyChangedWithoutRecalculation(nameof(DeviceKind));
            }
        }
        
        public bool AllowMultipleResults
        {
            get => _allowMultipleResults;
            internal set
            {
                if (_allowMultipleResults == value) 
                    return;
                
                _allowMultipleResults = value;
                OnPropertyChangedWithoutRecalculation(nameof(AllowMultipleResults));
            }
        }
        
        /// <summary>
        /// Not saved, unlike AllowMultipleResults, so it starts at zero after each load.
        /// </summary>
        [JsonIgnore]
        public int CurrentResultMatrixCount
        {
            get => _currentResultMatrixCount;
            internal set
            {
                if (_currentResultMatrixCount == value) 
                    return;
                
                _currentResultMatrixCount = value;
                OnPropertyChangedWithoutRecalculation(nameof(CurrentResultMatrixCount));
            }
        }
        
        [JsonIgnore]
        public RGBMatrixDriver? Driver
        {
            get => _driver;
            internal set
            {
                if (Equals(_driver, value)) 
                    return;
                
                _driver = value;
                OnPropertyChangedWithoutRecalculation(nameof(Driver));
            }
        }

        [JsonIgnore]
        public Action<Control>? EditHardwareSettings
        {
            get => _editHardwareSettings;
            internal set
            {
                if (Equals(_editHardwareSettings, value))
                    return;
                
                _editHardwareSettings = value;
                OnPropertyChangedWithoutRecalculation(nameof(EditHardwareSettings));
            }
        }

        /// <summary>
        /// Runs the TM1638 color integrity check before applying the device kind.
        /// </summary>
        public override void InitProfile(RGBMatrixProfile p)
        {
            p.CheckTM1638ColorIntegrity();
            // Uses the current DeviceKind, so a profile initialized before the driver sets it
            // receives the enum's default value.
            p.SetDeviceKind(this.DeviceKind);
        }
    }
}
