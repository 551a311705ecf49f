/*
 * Describes a named-protocol LED interface with a change-notifying interface id, a
 * serial-number-picker switch and its own DeviceDetection settings object. The picker switch is
 * off by default. CanHaveMultipleInstances reports that switch, so enabling it allows more than
 * one instance.
 */
using LanleLio;
using Newtonsoft.Json;
using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class LedsNamedProtocol : HardwareInterfaceBase, ISerialNumberPicker
    {
        private string _InterfaceId;
        private bool _IsSerialNumberPickerEnabled = false;

        public string InterfaceId
        {
            get => _InterfaceId;
            set
            {
                // Ordinal comparison means ids that differ only in letter case count as different
                // and do raise a change.
                if (string.Equals(_InterfaceId, value, StringComparison.Ordinal)) return;
                _InterfaceId = value;
                RaisePropertyChanged(nameof(InterfaceId));
            }
        }
        public bool IsSerialNumberPickerEnabled
        {
            get => _IsSerialNumberPickerEnabled;
            set
            {
                if (_IsSerialNumberPickerEnabled == value) return;
                _IsSerialNumberPickerEnabled = value;
                RaisePropertyChanged(nameof(IsSerialNumberPickerEnabled));
            }
        }
        public override HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.NamedProtocol;
        public override Boolean CanHaveMultipleInstances()
        {
            return IsSerialNumberPickerEnabled;
        }
        public DeviceDetection DeviceDetection { get; } = new DeviceDetection();

    }
}
