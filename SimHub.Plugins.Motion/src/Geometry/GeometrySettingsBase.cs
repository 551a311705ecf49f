using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace SimHub.Plugins.Motion.Geometry
{
    /// <summary>
    /// <para>
    /// Represents settings that are specific to geometry. This is serialized with <see cref="Newtonsoft.Json.JsonSerializer"/>.
    /// </para>
    /// <para>
    /// Every property change runs the <see cref="IMotionGeometryItem.ApplySettings()"/> method of the <see cref="Geometry"/>,
    /// unless the property is marked with <see cref="IgnoreSettingsAutoApplyAttribute"/>.
    /// </para>
    /// </summary>
    public class GeometrySettingsBase : INotifyPropertyChanged, IGeometrySettings
    {
        [JsonIgnore]
        public IMotionGeometryItem Geometry { get; internal set; }

        /// <summary>
        /// Generates a new object to have event listeners that will fire for every change to a property of derived settings.
        /// </summary>
        public GeometrySettingsBase()
        {
            // Every property change of a derived class reapplies the geometry, unless the named
            // property carries IgnoreSettingsAutoApplyAttribute. A name not found as a property
            // still applies.
            this.PropertyChanged += (s, e) =>
            {
                if (this.GetType().GetProperty(e.PropertyName)?.GetCustomAttributes(true).OfType<IgnoreSettingsAutoApplyAttribute>().Any() ?? false)
                {
                    return;
                }

                // Nothing happens while Geometry is unassigned, for example before attachment.
                this.Geometry?.ApplySettings();
            };
        }

        /// <summary>
        /// Upgrade runs before IsDeserializing is cleared and before the subclass hook, so hooks
        /// see the upgraded version.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            this.Version = this.Upgrade(this.Version);
            this.IsDeserializing = false;
            this.Deserialized(context);
        }

        protected virtual void Deserializing(StreamingContext context)
        {
        }

        protected virtual void Deserialized(StreamingContext context)
        {
        }

        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            // Set before the subclass hook so property setters can detect loading in progress.
            this.IsDeserializing = true;
            this.Deserializing(context);
        }

        /// <summary>
        /// The base returns 0, so without an override the stored version is reset to 0 after each
        /// load.
        /// </summary>
        protected virtual int Upgrade(int version) => 0;

        /// <summary>
        /// Private but opted into JSON so the version round-trips with the settings.
        /// </summary>
        [JsonProperty]
        private int Version { get; set; }

        protected bool IsDeserializing { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string PresetSource { get; set; }

        public virtual void InitDefaults()
        {
        }

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        protected virtual void RaisePropertyChanged(object source, string propertyName)
        {
            this.PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The forms the settings classes call: the change of a property of this object (by
        /// default the calling property).
        /// </summary>
        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => RaisePropertyChanged(this, propertyName);

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => RaisePropertyChanged(this, propertyName);

        protected void SendPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => RaisePropertyChanged(this, propertyName);

        protected void NotifyPropChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => RaisePropertyChanged(this, propertyName);

        protected void OnDependentPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => RaisePropertyChanged(this, propertyName);

        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => RaisePropertyChanged(this, propertyName);
    }
}
