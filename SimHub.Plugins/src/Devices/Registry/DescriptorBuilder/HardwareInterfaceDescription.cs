/*
 * Holds the descriptor's chosen hardware interface and switches it by type. Setting InterfaceType
 * stores the outgoing interface in a per-type cache, then reuses the cached instance for the new
 * type or builds a fresh one, so switching away and back restores the earlier settings. After the
 * switch it falls back to standard serial when the descriptor's data link is enabled and the new
 * interface cannot receive it. It then refreshes the LED mapping descriptions and raises
 * InterfaceType.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class HardwareInterfaceDescription : DescriptorItem
    {
        private HardwareInterfaceBase hardwareInterface = new LedsStandardSerialProtocol();
        /// <summary>
        /// The cache is keyed by concrete type, so it holds at most one instance per interface
        /// class. It is private, so Json.NET's default settings do not write it.
        /// </summary>
        private Dictionary<Type, HardwareInterfaceBase> Retention = new Dictionary<Type, HardwareInterfaceBase>();

        public HardwareInterfaceDescription(DescriptorContent descriptor) : base(descriptor)
        {
        }

        public HardwareInterfaceBase HardwareInterface
        {
            get => hardwareInterface;
            set
            {
                if (Equals(hardwareInterface, value))
                {
                    return;
                }

                hardwareInterface = value;
                RaisePropertyChanged(this, nameof(InterfaceType));
                RaisePropertyChanged(this, nameof(HardwareInterface));
            }
        }

        [JsonIgnore]
        public HardwareInterfaceType InterfaceType
        {
            // A null interface reads as StandardSerial.
            get => HardwareInterface?.HardwareInterfaceType ?? HardwareInterfaceType.StandardSerial;
            set
            {
                // Returning early leaves the cache and events untouched, so a repeated call with
                // the same type does nothing.
                if (InterfaceType == value)
                {
                    return;
                }

                if (HardwareInterface != null)
                {
                    // The outgoing instance is cached before it is replaced so that its settings
                    // survive a later switch back.
                    Retention[HardwareInterface.GetType()] = HardwareInterface;
                }

                switch (value)
                {
                    case HardwareInterfaceType.StandardSerial:
                        HardwareInterface = Retention.GetValueOrBuildDefault(typeof(LedsStandardSerialProtocol), () => new LedsStandardSerialProtocol());
                        break;
                    case HardwareInterfaceType.StandardHID:
                        HardwareInterface = Retention.GetValueOrBuildDefault(typeof(LedsStandardHIDProtocol), () => new LedsStandardHIDProtocol());
                        break;
                    case HardwareInterfaceType.ScreenPassThrough:
                        HardwareInterface = Retention.GetValueOrBuildDefault(typeof(ScreenPassThrough), () => new ScreenPassThrough());
                        break;
                    case HardwareInterfaceType.NamedProtocol:
                        HardwareInterface = Retention.GetValueOrBuildDefault(typeof(LedsNamedProtocol), () => new LedsNamedProtocol());
                        break;
                    case HardwareInterfaceType.Valravo:
                        HardwareInterface = Retention.GetValueOrBuildDefault(typeof(ValravoHardwareInterface), () => new ValravoHardwareInterface());
                        break;
                }

                // Example: with the data link enabled, choosing StandardHID reverts to the cached
                // or a new standard serial interface if HID cannot receive data. The raised
                // InterfaceType then reports StandardSerial. Without a Descriptor this check is
                // skipped.
                if ((Descriptor?.IsDataCommunicationFeatureEnabled() ?? false) && !HardwareInterface.CanReceiveDataCommunication)
                {
                    HardwareInterface = Retention.GetValueOrBuildDefault(typeof(LedsStandardSerialProtocol), () => new LedsStandardSerialProtocol());
                }

                Descriptor?.LedsFeature?.PhysicalLedsMappings?.UpdateDescriptions();
                // This is raised last, after the mapping refresh, so listeners see the final
                // interface.
                RaisePropertyChanged(this, nameof(InterfaceType));
            }
        }
    }
}
