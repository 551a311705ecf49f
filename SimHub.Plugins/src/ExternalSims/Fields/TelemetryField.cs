using System.ComponentModel;
using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.ExternalSims.Fields
{
    /// <summary>
    /// One field of a telemetry definition. Saved with its TypeName, so the definition file reads
    /// back into the same concrete class.
    /// </summary>
    [JsonConverter(typeof(AbstractConverter<TelemetryField>))]
    public abstract class TelemetryField : INotifyPropertyChanged, IAbstractSerialize
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty]
        public string TypeName => GetType().Name;

        /// <summary>
        /// The definition holding this field, set when it is added to its Fields.
        /// </summary>
        [JsonIgnore]
        public TelemetryDefinition Definition { get; internal set; }

        protected void OnChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Text that changes whenever the field's place in the packet changes.
        /// </summary>
        public abstract string GetStringSignature();

        public abstract FieldDescription ToFieldDescription();
    }
}
