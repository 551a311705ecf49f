/*
 * Provides the shared base of every LED effect: change-notified settings, the link to the owning
 * profile and the per-frame path that turns game data into a positioned result. GetResult builds
 * an empty result at StartPosition - 1, decides whether the effect is active from the parent's
 * flag, IsEnabled, ForceActive and the subclass's IsActive, records when it turned on, and only
 * then hands the result to the SetResultBase override. Setting ParentProfile raises ParentChanged,
 * which subclasses use to hook profile-level events. Clone copies an effect through a JSON round
 * trip and then reattaches it to the same profile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base
{
    /// <summary>
    /// One LED effect of a profile: when enabled and active for the game data, it draws its LEDs
    /// into a result starting at its StartPosition (1-based).
    /// </summary>
    public abstract class LedsContainerBase : EditableBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true so a newly created effect draws at once; ResetLeds carries this value over
        /// to the fresh instance.
        /// </summary>
        private bool isEnabled = true;
        /// <summary>
        /// Whether the previous GetResult call found the effect active, so EnabledSince is reset
        /// only on the call where it switches from inactive to active.
        /// </summary>
        private bool wasActive;
        private string description;
        /// <summary>
        /// 1-based: GetResult and GetGroupResult subtract one, so the default 1 gives result
        /// Position 0.
        /// </summary>
        private int startPosition = 1;
        private Profile parentProfile;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only when ParentProfile is set to a different instance;
        /// IncludeProfileGroupContainer uses it to subscribe to the profile list once a profile is
        /// attached.
        /// </summary>
        public event EventHandler ParentChanged;

        /// <summary>
        /// Each setter below returns early on an equal value, so assigning the same value raises no
        /// change notice.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; OnProfileUpdated(nameof(IsEnabled)); }
        }

        public string Description
        {
            get => description;
            set { if (description == value) return; description = value; OnProfileUpdated(nameof(Description)); }
        }

        public int StartPosition
        {
            get => startPosition;
            set { if (startPosition == value) return; startPosition = value; OnProfileUpdated(nameof(StartPosition)); }
        }

        /// <summary>
        /// A plain auto property with no change notice and no JsonIgnore, so the expanded state is
        /// saved with the effect.
        /// </summary>
        public bool EditorExpanded { get; set; }

        /// <summary>The group (or profile) whose LedContainers holds the effect.</summary>
        [JsonIgnore]
        public IContainerGroup Parent { get; internal set; }

        private bool isSelected;

        /// <summary>Whether the effect is selected in the editor list (for the bulk actions).</summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get => isSelected;
            set { if (isSelected == value) return; isSelected = value; RaisePropertyChanged(nameof(IsSelected)); }
        }

        /// <summary>Shows where the effect's LEDs start.</summary>
        public void ShowPosition()
        {
            // Uses Description as the title, falling back to ContainerName when Description is
            // null.
            _ = SimHub.Plugins.Styles.SHMessageBox.Show($"This effect starts at LED {StartPosition}.", Description ?? ContainerName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// Makes GetResult treat the effect as active without calling IsActive, though both enable
        /// flags must still be true.
        /// </summary>
        [JsonIgnore]
        public bool ForceActive { get; set; }

        [JsonIgnore]
        public virtual bool CanForceActive { get; set; }

        /// <summary>When the effect last became active; timed effects count from it.</summary>
        [JsonIgnore]
        public DateTime EnabledSince { get; private set; } = DateTime.Now;

        [JsonIgnore]
        public Profile ParentProfile
        {
            get => parentProfile;
            internal set
            {
                // Reference comparison: reassigning the same profile raises no ParentChanged.
                if (parentProfile == value) return;
                parentProfile = value;
                ParentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [JsonIgnore]
        public HSLPreference HSLPreference => ParentProfile?.HSLPreference ?? HSLPreference.Default;

        [JsonIgnore]
        public bool IsRestrictedColorSet => ParentProfile?.Settings?.IsRestrictedColorSet ?? false;

        /// <summary>The colours a restricted colour set LED can show: the device's own (Settings.AvailableColors), else (TM1638) off, red, green, yellow.</summary>
        [JsonIgnore]
        public IEnumerable<System.Drawing.Color> RestrictedColorSet => ParentProfile?.Settings?.AvailableColors ?? new[]
        {
            System.Drawing.Color.FromArgb(255, 0, 0, 0), System.Drawing.Color.FromArgb(255, 255, 0, 0),
            System.Drawing.Color.FromArgb(255, 0, 255, 0), System.Drawing.Color.FromArgb(255, 255, 255, 0)
        };

        /// <summary>
        /// Reads the ContainerMetadataAttribute on the concrete type only (inherit false), for
        /// example "Include profile" for IncludeProfileGroupContainer, and falls back to the class
        /// name when the type has none.
        /// </summary>
        [JsonIgnore]
        public virtual string ContainerName => GetType().GetCustomAttributes(typeof(Attributes.ContainerMetadataAttribute), false)
            .Cast<Attributes.ContainerMetadataAttribute>().FirstOrDefault()?.Name ?? GetType().Name;

        [JsonIgnore]
        public virtual Control MainLedsEditor => null;

        [JsonIgnore]
        public virtual Control AdditionnalGroupEditor => null;

        [JsonIgnore]
        public virtual Control SecondaryGroupEditor => null;

        [JsonIgnore]
        public virtual IEnumerable<ControlContainer> ColorBehaviourEditors => Enumerable.Empty<ControlContainer>();

        [JsonIgnore]
        public virtual int ColorEditorColumnSpan => 1;

        protected abstract bool IsActive(LedsGameData data);

        public virtual void LoadDefaultSettings()
        {
        }

        public virtual bool RequireBackgroundClear() => false;

        /// <summary>
        /// Effects that include other profiles override this; IncludeProfileGroupContainer uses the
        /// list to keep include loops out of its picker.
        /// </summary>
        public virtual List<Profile> GetDependencies() => new List<Profile>();

        public virtual void UpdatePreview()
        {
        }

        /// <summary>
        /// The default returns the positioned result untouched, so an active effect that does not
        /// override this adds no LEDs.
        /// </summary>
        public virtual LedResult SetResultBase(LedsGameData data, LedResult result, List<Profile> includedFrom) => result;

        /// <summary>
        /// The effect's LEDs for this frame: empty (placed at StartPosition) when the effect or its
        /// parent is disabled or the effect is not active.
        /// </summary>
        public virtual LedResult GetResult(LedsGameData data, bool isEnabled, List<Profile> includedFrom)
        {
            // Example: StartPosition 5 gives Position 4.
            var result = new LedResult(HSLPreference) { Position = StartPosition - 1 };
            // The isEnabled parameter carries the parent's state, so disabling a group silences
            // every effect inside it; because ForceActive is checked first, IsActive is not
            // evaluated while it is set.
            var active = isEnabled && IsEnabled && (ForceActive || IsActive(data));
            if (active && !wasActive)
            {
                // Prefers the frame time of the latest plugin data so timed effects count from
                // game time, and uses the wall clock when no data has arrived.
                EnabledSince = PluginManager.Instance?.LastData?.FrameTime ?? DateTime.Now;
            }

            // Updated on every call, inactive ones included, so an effect that turns off and on
            // again gets a new EnabledSince.
            wasActive = active;
            // An inactive effect still returns its empty result with the right Position, so the
            // caller's Stack or Merge receives a correctly placed empty block.
            return active ? SetResultBase(data, result, includedFrom) : result;
        }

        public LedsContainerBase Clone()
        {
            // Serialises and deserialises as the runtime type with the profile's JSON settings, so
            // JsonIgnore members such as Parent, IsSelected and ForceActive are not carried over.
            var clone = (LedsContainerBase)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this, Profile.JsonSettings), GetType(), Profile.JsonSettings);
            // The clone's field starts null, so this assignment raises ParentChanged on the clone
            // whenever the source has a profile; Parent stays unset until the clone joins a group.
            clone.ParentProfile = ParentProfile;
            return clone;
        }

        /// <summary>Colours of a restricted colour set device stay within that set.</summary>
        public virtual void CheckRestrictedColorSetIntegrity()
        {
        }

        protected override UserControl GetEditControl() => null;

        protected ControlContainer ControlContainer(Control control) => new ControlContainer(control);

        /// <summary>
        /// NotifyPropertyChanged, NPC, OnProfilerPropertyChanged and OnProfileUpdated all forward
        /// here, so each raises the same PropertyChanged event.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void NotifyPropertyChanged(string propertyName) => RaisePropertyChanged(propertyName);

        protected void NPC(string propertyName) => RaisePropertyChanged(propertyName);

        protected void OnProfilerPropertyChanged(string propertyName) => RaisePropertyChanged(propertyName);

        protected void OnProfileUpdated(string propertyName) => RaisePropertyChanged(propertyName);

        /// <summary>Raises the change and refreshes the effect's preview.</summary>
        protected void NotifyAndRefresh(string propertyName)
        {
            // The notice is raised before the preview refresh, so listeners have seen the new
            // value by the time UpdatePreview runs.
            RaisePropertyChanged(propertyName);
            UpdatePreview();
        }
    }
}
