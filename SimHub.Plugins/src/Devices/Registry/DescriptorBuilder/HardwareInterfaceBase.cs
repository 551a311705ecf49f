/*
 * Abstract base for the hardware interfaces a descriptor can use. JSON reads it through
 * AbstractConverter, which is given LedsStandardSerialProtocol as its second type argument, and
 * TypeName exposes the concrete class name. Subclasses report their HardwareInterfaceType and
 * whether multiple instances are allowed. They can also accept data communication, which defaults
 * to false, and override Rescan, which does nothing here.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    [JsonConverter(typeof(AbstractConverter<HardwareInterfaceBase, LedsStandardSerialProtocol>))]
    public abstract class HardwareInterfaceBase : IAbstractSerialize, INotifyPropertyChanged
    {
        public string TypeName => GetType().Name;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This overload lets an event name a sender other than this.
        /// </summary>
        protected void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(this, propertyName);
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs from the stored one.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, string propertyName, params string[] alsoChangedPropertyNames)
        {
            // The static object.Equals handles null on either side, so a null field compared with
            // a null value counts as unchanged.
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            // Each extra name is raised after the main one, for properties derived from this
            // field. The true result tells the caller the field changed.
            foreach (var name in alsoChangedPropertyNames)
            {
                RaisePropertyChanged(name);
            }
            return true;
        }

        [JsonIgnore]
        public virtual bool CanReceiveDataCommunication => false;

        public abstract bool CanHaveMultipleInstances();

        [JsonIgnore]
        public abstract HardwareInterfaceType HardwareInterfaceType { get; }

        public virtual void Rescan()
        {
        }
    }
}
