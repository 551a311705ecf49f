/*
 * Base for an output's settings: it holds an identity GUID, a preset source, an idling flag and a
 * link to the live output, and raises PropertyChanged on each change. The constructor subscribes
 * to its own event, so every notified change calls ApplySettings on the attached output, including
 * the change raised when Output is set. AfterLoading and AfterSaving keep the serial port of
 * ISerialPortSettings implementers in a separate JSON file named after OutputId. JSON members with
 * no matching property are kept in ExtParams.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Outputs;
using TaltaZa;
using TaltaZa.Extensions;

namespace Simhub.Plugins.Motion.Models
{
    public class OutputSettingsBase : INotifyPropertyChanged
    {
        [JsonProperty]
        public Guid OutputId { get => this.outputId;
            // A new GUID is assigned at construction. JsonProperty lets Json.NET use this internal
            // setter, so a saved id replaces it on load and also changes the port file name.
            internal set {
                if (this.outputId == value)
                    return;

                this.outputId = value;
                this.OnPropertyChanged();
            }
        }

        public string PresetSource
        {
            get { return this.presetSource; }
            set
            {
                if (string.Equals(this.presetSource, value, StringComparison.Ordinal))
                    return;

                this.presetSource = value;
                this.OnPropertyChanged();
            }

        }

        private Guid outputId = Guid.NewGuid();

        /// <summary>
        /// The handler reads Output when it runs, so changes made before an output is attached do
        /// nothing.
        /// </summary>
        public OutputSettingsBase()
        {
            /*Corrects the failure to apply changes on edit settings state from the platforms*/
            this.PropertyChanged += (s , e) => this.Output?.ApplySettings();
        }

        private string PortFile() => "PluginsData\\Common\\MotionInterfaces\\" + this.OutputId.ToString() + "_ComPort.json";

        /// <summary>
        /// Call after deserialization. If the port file exists, the string stored in it replaces
        /// SerialPort; a null read keeps the value already loaded.
        /// </summary>
        public void AfterLoading()
        {
            if (this is ISerialPortSettings outputSettings && TaltaZa.FileOP.Exists(this.PortFile()))
                outputSettings.SerialPort = this.PortFile().FromJsonFileWithVersionning<string>(5) ?? outputSettings.SerialPort;
        }

        /// <summary>
        /// Writes the current SerialPort to the same per-id file that AfterLoading reads.
        /// </summary>
        public void AfterSaving()
        {
            if (this is ISerialPortSettings outputSettings)
                outputSettings.SerialPort.ToJsonFileWithVersionning(this.PortFile());
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether this output can be put into idle mode
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [System.ComponentModel.DefaultValue(true)]
        public bool AllowIdling
        {
            get => this.allowIdling;
            set
            {
                if (this.allowIdling == value)
                    return;

                this.allowIdling = value;
                this.OnPropertyChanged();
            }
        }

        private bool allowIdling = true;

        /// <summary>
        /// Load the default settings
        /// </summary>
        public virtual void LoadDefaultSettings()
        {
        }

        /// <summary>
        /// Excluded from JSON and set at runtime to the output that ApplySettings is called on.
        /// </summary>
        [JsonIgnore]
        public IMotionOutput Output
        {
            get => this.output;
            internal set
            {
                if (Equals(this.output, value))
                    return;

                this.output = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs the subclass hook first. If this instance also implements
        /// IActuatorOrderingSettings, it then clears the ordering's setup warnings.
        /// </summary>
        public void ResetWarnings()
        {
            ResetWarningsInternal();
            if (this is IActuatorOrderingSettings actSettings)
                actSettings.ActuatorOrderingSettings.ResetSetupWarnings();
        }

        protected virtual void ResetWarningsInternal() { }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The other forms the output settings call.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e) => this.PropertyChanged?.Invoke(this, e);

        /// <summary>
        /// This and the next two methods are aliases of OnPropertyChanged, so each of them also
        /// triggers the constructor's ApplySettings handler.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        protected void OnPropertyChangedAuto([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        protected void FireSettingsChanged(PropertyChangedEventArgs e) => OnPropertyChanged(e);

        /// <summary>
        /// Shared change notices of the settings' properties.
        /// </summary>
        protected static class PropertyChangedArgs
        {
            /// <summary>
            /// These shared instances avoid creating new event args for each notification.
            /// </summary>
            public static readonly PropertyChangedEventArgs EnableDataLogging = new PropertyChangedEventArgs("EnableDataLogging");
            public static readonly PropertyChangedEventArgs CurrentLoggingFile = new PropertyChangedEventArgs("CurrentLoggingFile");
            public static readonly PropertyChangedEventArgs LoggingName = new PropertyChangedEventArgs("LoggingName");
            public static readonly PropertyChangedEventArgs PortDescription = new PropertyChangedEventArgs("PortDescription");
            public static readonly PropertyChangedEventArgs SerialPort = new PropertyChangedEventArgs("SerialPort");
        }

        /// <summary>
        /// Json.NET stores unmatched JSON members here on load and writes them back on save, so
        /// unknown fields survive a round trip.
        /// </summary>
        [JsonExtensionData]
        internal JObject ExtParams;
        private string presetSource;
        private IMotionOutput output;
    }
}
