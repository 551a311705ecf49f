/*
 * Holds the definition's active hardware interface and lets the UI switch it by type through
 * InterfaceType. When the type changes, the outgoing instance is stored in Retention keyed by its
 * class. Switching back to that class then reuses the earlier instance with its settings instead
 * of starting over. After each switch the LED mapping descriptions are refreshed.
 */
using Newtonsoft.Json;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using TaltaZa.BindingAssist;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class HardwareInterfaceDescription : DescriptorItem
    {
        public HardwareInterfaceDescription(DescriptorContent descriptor) : base(descriptor)
        {
        }

        /// <summary>
        /// Starts as standard serial, matching the type InterfaceType reports when the interface is
        /// null.
        /// </summary>
        private HardwareInterfaceBase hardwareInterface = new LEDS.LedsStandardSerialProtocol();

        /// <summary>
        /// Keeps one instance per interface class, in memory only.
        /// </summary>
        private Dictionary<Type, HardwareInterfaceBase> Retention = new Dictionary<Type, HardwareInterfaceBase>();
 
        public HardwareInterfaceBase HardwareInterface
        {
            get => hardwareInterface;
            set
            {
                if(object.Equals(hardwareInterface, value))
                {
                    return;
                }
                hardwareInterface = value;
                // InterfaceType is computed from this property, so its notification is raised too.
                RaisePropertyChanged(nameof(InterfaceType));
                RaisePropertyChanged();
            }
        }

        [JsonIgnore]
        public HardwareInterfaceType InterfaceType { get => HardwareInterface?.HardwareInterfaceType ?? HardwareInterfaceType.StandardSerial; set
            {
                if(InterfaceType == value)
                {
                    return;
                }

                if (HardwareInterface != null)
                {
                    // Keyed by the runtime class, the same key the cases below look up.
                    Retention[HardwareInterface.GetType()] = HardwareInterface;
                }
                // Each case asks Retention for the matching class, with a factory for a fresh
                // instance. Example: switching serial to HID and back to serial gets the serial
                // instance saved at the first switch. A value outside these four cases leaves the
                // current interface in place.
                switch (value)
                {
                    case HardwareInterfaceType.StandardSerial:
                        HardwareInterface = Retention.GetValueOrBuildDefault(typeof(LEDS.LedsStandardSerialProtocol), () => new LEDS.LedsStandardSerialProtocol());
                        break;

                    case HardwareInterfaceType.StandardHID:
                        HardwareInterface = Retention.GetValueOrBuildDefault(typeof(LEDS.LedsStandardHIDProtocol), () => new LEDS.LedsStandardHIDProtocol());
                        break;

                    case HardwareInterfaceType.ScreenPassThrough:
                        HardwareInterface = Retention.GetValueOrBuildDefault(typeof(ScreenPassThrough), () => new ScreenPassThrough());
                        break;

                    case HardwareInterfaceType.NamedProtocol:
                        HardwareInterface = Retention.GetValueOrBuildDefault(typeof(LEDS.LedsNamedProtocol), () => new LEDS.LedsNamedProtocol());
                        break;
                }
                // Mapping descriptions are refreshed after every switch, and each step of the
                // chain is null-conditional.
                Descriptor?.LedsFeature?.PhysicalLedsMappings?.UpdateDescriptions();
                RaisePropertyChanged();
            }
        }
    }
}
