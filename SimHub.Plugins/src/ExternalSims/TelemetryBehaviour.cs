/*
 * Holds telemetry behaviour settings for one external sim manifest. Each setter ignores a value
 * equal to the current one. Otherwise it stores the value and calls DefinitionChanged, which makes
 * the owning manifest recompute its signatures and packet length and raise OnDefinitionChanged.
 * Only after that does the setter raise its own PropertyChanged.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System.ComponentModel;

namespace SimHub.Plugins.ExternalSims
{
    public class TelemetryBehaviour : INotifyPropertyChanged
    {
        private bool allowGimbleLockSanitizer;
        private GameFamily gameFamily = GameFamily.Arcade;
        private double defaultMaxSpeed = 40;
        private bool hasRumbleStripsContactSurface = true;
        public TelemetryBehaviour(ExternalSimManifest manifest)
        {
            this.Manifest = manifest;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// JsonIgnore keeps the back reference to the owning manifest out of the JSON output.
        /// </summary>
        [JsonIgnore]
        public ExternalSimManifest Manifest { get; }

        public GameFamily GameFamily
        {
            get
            {
                return gameFamily;
            }
            set
            {
                if (gameFamily == value) return;
                gameFamily = value;
                this.DefinitionChanged();
                OnPropertyChanged(nameof(this.GameFamily));
            }
        }

        public double DefaultMaxSpeed
        {
            get
            {
                return defaultMaxSpeed;
            }
            set
            {
                // Exact double equality is used here, so even a tiny change counts as a definition
                // change.
                if (defaultMaxSpeed == value) return;
                defaultMaxSpeed = value;
                this.DefinitionChanged();
                OnPropertyChanged(nameof(this.DefaultMaxSpeed));
            }
        }

        public bool HasRumbleStripsContactSurface
        {
            get
            {
                return hasRumbleStripsContactSurface;
            }
            set
            {
                if (hasRumbleStripsContactSurface == value) return;
                hasRumbleStripsContactSurface = value;
                this.DefinitionChanged();
                OnPropertyChanged(nameof(this.HasRumbleStripsContactSurface));
            }
        }

        public bool AllowGimbleLockSanitizer
        {
            get
            {
                return allowGimbleLockSanitizer;
            }
            set
            {
                if (allowGimbleLockSanitizer == value) return;
                allowGimbleLockSanitizer = value;
                this.DefinitionChanged();
                OnPropertyChanged(nameof(this.AllowGimbleLockSanitizer));
            }
        }

        internal void DefinitionChanged()
        {
            // The null-conditional call means a behaviour built with a null manifest still accepts
            // changes and notifies no manifest. While the manifest is deserializing, its own
            // DefinitionChanged returns early.
            this.Manifest?.DefinitionChanged();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
