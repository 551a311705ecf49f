/*
 * Holds the settings and live state of one wind effect on top of the profile settings base.
 * Persisted values include the correction settings, the increment step and the enabled flag. The
 * left, centre and right visibility flags, the output status, the three plugin messages and the
 * owner are JSON-ignored and exist only at runtime. Each setter raises a change notification
 * through RaisePropertyChanged only when its value changes. ShowEnableToggle forwards to the
 * owner, so Owner must be set before it is read.
 */
using Newtonsoft.Json;
using SimHub.Plugins.ProfilesCommon;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    public class WindSettingsBase:ProfileSettingsBase<WindProfile,WindSettingsBase>, IWindActivation
    {
        private bool _showLeft = true;
        private bool _showCenter = true;
        private bool _showRight = true;
        private PluginMessage _staticWindMessage;
        private PluginMessage _dynamicWindMessage;
        private int _incrementSteps = 5;
        private PluginMessage _pluginWindMessage;
        private WindBase _owner;

        /// <summary>
        /// Not saved, so each new instance starts with all three channels visible.
        /// </summary>
        [JsonIgnore]
        public virtual bool ShowLeft
        {
            get => _showLeft;
            set
            {
                if (_showLeft == value) return;
                _showLeft = value;
                OnPropertyChanged();
            }
        }
        [JsonIgnore]
        public virtual bool ShowCenter
        {
            get => _showCenter;
            set
            {
                if (_showCenter == value) return;
                _showCenter = value;
                OnPropertyChanged();
            }
        }
        [JsonIgnore]
        public virtual bool ShowRight
        {
            get => _showRight;
            set
            {
                if (_showRight == value) return;
                _showRight = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => RaisePropertyChanged(propertyName);

        public CorrectionSettings CorrectionSettings { get; } = new CorrectionSettings();

        [JsonIgnore]
        public OutputStatus OutputStatus { get; } = new OutputStatus();

        /// <summary>
        /// Uses the file-dialog filter format of a description, then a pipe, then a pattern.
        /// </summary>
        [JsonIgnore]
        public override string FileFilter => "Wind profile (*.shwindprofile)|*.shwindprofile";

        /// <summary>
        /// Profiles need no per-profile setup here.
        /// </summary>
        public override void InitProfile(WindProfile p)
        {

        }
        
        
        /// <summary>
        /// Reading this while Owner is still null throws a NullReferenceException.
        /// </summary>
        public bool ShowEnableToggle => Owner.ShowEnableToggle;
        
        /// <summary>
        /// Returns only the plugin message; the static and dynamic messages are reached through
        /// their own properties.
        /// </summary>
        public PluginMessage GetMessage()
        {
            return PluginWindMessage;
        }
        /// <summary>
        /// Persisted, and starts at 5 when no saved value overrides it.
        /// </summary>
        public int IncrementSteps
        {
            get => _incrementSteps;
            set
            {
                if (_incrementSteps == value) return;
                _incrementSteps = value; 
                OnPropertyChanged();
            }
        }
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Only code in this assembly sets the messages; views just read and bind to them.
        /// </summary>
        [JsonIgnore]
        public PluginMessage StaticWindMessage
        {
            get => _staticWindMessage;
            internal set
            {
                if (Equals(_staticWindMessage, value)) return;
                _staticWindMessage = value;
                OnPropertyChanged();
            }
        }
        [JsonIgnore]
        public PluginMessage DynamicWindMessage
        {
            get => _dynamicWindMessage;
            internal set
            {
                if (Equals(_dynamicWindMessage, value)) return;
                _dynamicWindMessage = value;
                OnPropertyChanged();
            }
        }
        [JsonIgnore]
        public PluginMessage PluginWindMessage
        {
            get => _pluginWindMessage;
            internal set
            {
                if (Equals(_pluginWindMessage, value)) return;
                _pluginWindMessage = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public WindBase Owner
        {
            get => _owner;
            internal set
            {
                if (Equals(_owner, value)) return;
                _owner = value;
                // ShowEnableToggle is read from Owner, so its notification is raised as well so
                // that bound views requery it.
                OnPropertyChanged(nameof(ShowEnableToggle));
                OnPropertyChanged(nameof(Owner));
            }
        }

    }
}
