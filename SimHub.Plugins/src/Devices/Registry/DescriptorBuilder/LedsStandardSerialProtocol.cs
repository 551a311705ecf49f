/*
 * Settings for an LED device driven over the standard serial protocol, including whether custom
 * serial commands are enabled and how they are edited. CustomSerialsCommandsMode gets its default
 * from where the object came from: a freshly created object reports ShipInDefinition, while one
 * loaded from JSON reports UserEditable unless the JSON stated a mode, which OnDeserialized
 * enforces after loading.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.SerialComm;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class LedsStandardSerialProtocol : HardwareInterfaceBase, ISerialNumberPicker
    {
        bool _IsSerialNumberPickerEnabled;

        public DeviceDetection DeviceDetection { get; } = new DeviceDetection();

        public bool IsSerialNumberPickerEnabled
        {
            get => _IsSerialNumberPickerEnabled;
            set => SetProperty(ref _IsSerialNumberPickerEnabled, value, nameof(IsSerialNumberPickerEnabled));
        }

        bool _EnableCustomSerialsCommands = false;

        public bool EnableCustomSerialsCommands
        {
            get => _EnableCustomSerialsCommands; 
            set => SetProperty(ref _EnableCustomSerialsCommands, value, nameof(EnableCustomSerialsCommands));
        }

        /// <summary>
        /// Null until a mode is set explicitly or filled in after deserialization.
        /// </summary>
        SerialCustomMessagesMode? customSerialsCommandsMode = null;
        bool deserialized = false;

        public SerialCustomMessagesMode CustomSerialsCommandsMode
        {
            get
            {
                // An explicit value wins; otherwise the deserialized flag picks the default, e.g.
                // a new object with nothing set returns ShipInDefinition.
                return customSerialsCommandsMode ?? (deserialized
                    ? SerialCustomMessagesMode.UserEditable
                    : SerialCustomMessagesMode.ShipInDefinition);
            }
            set
            {
                // No equality check, so every assignment raises a change notification.
                customSerialsCommandsMode = value;
                RaisePropertyChanged(nameof(CustomSerialsCommandsMode));
            }
        }

        LedSerialDeviceExtensionSetting _CustomSerialsCommands = new LedSerialDeviceExtensionSetting();

        public LedSerialDeviceExtensionSetting CustomSerialsCommands
        {
            get => _CustomSerialsCommands;
            set => SetProperty(ref _CustomSerialsCommands, value, nameof(CustomSerialsCommands));
        }

        bool _ShowHSLBrightnessSetting = false;

        public bool ShowHSLBrightnessSetting
        {
            get => _ShowHSLBrightnessSetting;
            set => SetProperty(ref _ShowHSLBrightnessSetting, value, nameof(ShowHSLBrightnessSetting));
        }

        /// <summary>
        /// Several instances are allowed only while the serial number picker is enabled.
        /// </summary>
        public override bool CanHaveMultipleInstances() => IsSerialNumberPickerEnabled;

        [JsonIgnore]
        public override bool CanReceiveDataCommunication { get => true; }

        [JsonIgnore]
        public override HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.StandardSerial;

        /// <summary>
        /// Json.NET calls this after it has filled the properties, so a mode read from the JSON is
        /// already in place and only a missing mode is replaced with UserEditable.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            deserialized = true;
            if (customSerialsCommandsMode == null)
            {
                customSerialsCommandsMode = SerialCustomMessagesMode.UserEditable;
            }
        }
    }
}
