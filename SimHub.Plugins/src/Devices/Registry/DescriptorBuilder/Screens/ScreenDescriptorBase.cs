/*
 * Abstract base for the screen kind of a device descriptor. Each subclass states its ScreenModel,
 * whether and how it is detected, whether several instances are allowed, and how to create the
 * device instance. Descriptor points back to the owning content and is kept out of JSON.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    using PropertyChanged;

    using System.ComponentModel;

    using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
    using SimHub.Plugins.SettingsBuilderModule;

    using System.Windows;
    using System.Windows.Controls.Primitives;

    using TaltaZa.Extensions;

    /// <summary>
    /// Deserialization goes through AbstractConverter, with NoScreen as its second type argument.
    /// TypeName, the runtime class name, is written alongside because it is not ignored.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(AbstractConverter<ScreenDescriptorBase, NoScreen>))]
    [AddINotifyPropertyChangedInterface]
    public abstract class ScreenDescriptorBase : IAbstractSerialize, INotifyPropertyChanged
    {
        [Newtonsoft.Json.JsonIgnore]
        public abstract ScreenModel ScreenModel { get; }

        /// <summary>
        /// screenLedsPassThrough is passed on to the created device; whether it is used depends on
        /// the subclass.
        /// </summary>
        internal abstract CompositableDeviceInstance Create(int screenLedsPassThrough);

        public abstract ScreenUSBRequest GetScreenDetection(bool standalone);

        public abstract bool CanBeDetectedAutomatically();

        public abstract bool CanHaveMultipleInstances();

        [Newtonsoft.Json.JsonIgnore]
        public DescriptorContent Descriptor { get; set; }

        public string TypeName => GetType().Name;

        [Newtonsoft.Json.JsonIgnore]
        public virtual bool HasLedsPassThrough => false;

        /// <summary>
        /// A message shown with the screen in the device's settings; empty by default.
        /// </summary>
        public virtual string InformationMessage { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing when no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
