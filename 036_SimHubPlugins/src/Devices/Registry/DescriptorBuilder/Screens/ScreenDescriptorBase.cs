namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    using PropertyChanged;

    using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
    using SimHub.Plugins.SettingsBuilderModule;

    using System.Windows;
    using System.Windows.Controls.Primitives;

    using TaltaZa.Extensions;

    /// <summary>
    /// Deserialization picks the concrete type, falling back to NoScreen.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(AbstractConverter<ScreenDescriptorBase, NoScreen>))]
    [AddINotifyPropertyChangedInterface]
    public abstract class ScreenDescriptorBase : IAbstractSerialize
    {
        [Newtonsoft.Json.JsonIgnore]
        public abstract ScreenModel ScreenModel { get; }

        internal abstract CompositableDeviceInstance Create(int screenLedsPassThrough);

        public abstract ScreenUSBRequest GetScreenDetection(bool standalone);

        public abstract bool CanBeDetectedAutomatically();

        public abstract bool CanHaveMultipleInstances();

        [Newtonsoft.Json.JsonIgnore]
        public DescriptorContent Descriptor { get; set; }

        /// <summary>
        /// Serialized so the converter can choose the concrete subclass when reading it back.
        /// </summary>
        public string TypeName => GetType().Name;

        [Newtonsoft.Json.JsonIgnore]
        public virtual bool HasLedsPassThrough => false;
    }
}
