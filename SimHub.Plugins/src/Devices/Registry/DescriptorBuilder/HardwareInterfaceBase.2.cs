/*
 * Abstract base for the hardware interface variants a definition can use; each subclass reports
 * its HardwareInterfaceType and whether several instances are allowed. Json.NET reads and writes
 * it through AbstractConverter, and TypeName, the runtime class name, is serialized with it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using SimHub.Plugins.SettingsBuilderModule;
using System.ComponentModel;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    [JsonConverter(typeof(AbstractConverter<HardwareInterfaceBase, LedsStandardSerialProtocol>))]
    public abstract class HardwareInterfaceBase : IAbstractSerialize, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        public abstract bool CanHaveMultipleInstances();

        public string TypeName => GetType().Name;

        /// <summary>
        /// Not serialized. Each subclass supplies it, and HardwareInterfaceDescription's
        /// InterfaceType reads it.
        /// </summary>
        [JsonIgnore]
        public abstract HardwareInterfaceType HardwareInterfaceType { get; }
            
        /// <summary>
        /// Does nothing by default; the builder's rescan button calls it on the active interface.
        /// </summary>
        public virtual void Rescan()
        {
        }
    }
}
