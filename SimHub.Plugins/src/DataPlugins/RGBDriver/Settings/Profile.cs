using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Plugins.BrightnessControl;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.RGBDriver.Settings
{
    /// <summary>
    /// An RGB LED profile: its effects, merged (or stacked) from the first to the last, give the
    /// LED colours. Formulas of its effects read the game data through NcalcEngine.
    /// </summary>
    public class Profile : ProfileBase<Profile, LedsSettings>, IContainerGroup
    {
        /// <summary>
        /// Auto type names, matching LedContainers, so concrete effect types survive a save and
        /// load.
        /// </summary>
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private bool stackLeftToRight;

        public Profile()
        {
            // After any change, every top-level effect has this profile as both its owner and its
            // parent.
            LedContainers.CollectionChanged += (s, e) =>
            {
                foreach (var container in LedContainers)
                {
                    container.ParentProfile = this;
                    container.Parent = this;
                }
            };
        }

        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        public ObservableCollection<LedsContainerBase> LedContainers { get; } = new ObservableCollection<LedsContainerBase>();

        [JsonIgnore]
        public IReadOnlyDictionary<int, LedsContainerBase> LedContainersReadonly => LedContainers.Select((c, i) => new { c, i }).ToDictionary(x => x.i, x => x.c);

        [JsonIgnore]
        public NCalcEngineBase NcalcEngine { get; } = new NCalcEngineBase();

        /// <summary>
        /// Falls back to the default while no settings are attached.
        /// </summary>
        [JsonIgnore]
        public HSLPreference HSLPreference => Settings?.HSLPreference ?? HSLPreference.Default;

        /// <summary>
        /// Top-level effects start at position 1.
        /// </summary>
        [JsonIgnore]
        public int StartPosition => 1;

        public bool StackLeftToRight
        {
            get => stackLeftToRight;
            set { if (stackLeftToRight == value) return; stackLeftToRight = value; RaisePropertyChanged(this, nameof(StackLeftToRight)); }
        }

        public double GlobalBrightness
        {
            get => globalBrightness;
            // Drops the cached preset so that the next read builds one from the new value.
            set { globalBrightness = value; globalBrightnessPreset = null; }
        }

        /// <summary>
        /// GlobalBrightness as a brightness preset; changing the preset's brightness writes it back.
        /// </summary>
        [JsonIgnore]
        public DoubleBrightnessPreset EffectiveGlobalBrightnessPreset => globalBrightnessPreset ?? (globalBrightnessPreset = new DoubleBrightnessPreset(globalBrightness, () => globalBrightness = globalBrightnessPreset.Brightness));

        private double globalBrightness = 100;
        /// <summary>
        /// Built lazily; its callback writes the preset's brightness back without dropping the
        /// preset, unlike the GlobalBrightness setter.
        /// </summary>
        private DoubleBrightnessPreset globalBrightnessPreset;

        /// <summary>
        /// A profile never asks for the background to be cleared.
        /// </summary>
        public bool RequireBackgroundClear() => false;

        [JsonIgnore]
        public override Control ProfileContentControl => null;

        public override void CopyProfilePropertiesFrom(Profile p)
        {
            // Cleared first so that none of the old effects remain; each effect of p is added as
            // its clone.
            LedContainers.Clear();
            foreach (var container in p.LedContainers)
            {
                LedContainers.Add(container.Clone());
            }

            StackLeftToRight = p.StackLeftToRight;
            // This goes through the setter, so the cached brightness preset is dropped as well.
            GlobalBrightness = p.GlobalBrightness;
        }

        public override void OnDeserialized()
        {
            // Once loading completes, every top-level effect is pointed at this profile again.
            base.OnDeserialized();
            foreach (var container in LedContainers)
            {
                container.ParentProfile = this;
            }
        }

        /// <summary>A new effect of the factory's type for this profile.</summary>
        public LedsContainerBase CreateEffect(RGBContainerFactory factory, bool loadDefaultSettings)
        {
            // The factory's type needs a public parameterless constructor and must derive from
            // LedsContainerBase, or this throws.
            var container = (LedsContainerBase)System.Activator.CreateInstance(factory.ContainerType);
            // The profile is set before defaults load; the new effect is not added to
            // LedContainers here.
            container.ParentProfile = this;
            if (loadDefaultSettings)
            {
                container.LoadDefaultSettings();
                // Runs only after the defaults are loaded.
                container.CheckRestrictedColorSetIntegrity();
            }

            return container;
        }

        /// <summary>
        /// Distinct, so an included profile is listed once.
        /// </summary>
        public List<Profile> GetDependencies() => LedContainers.SelectMany(i => i.GetDependencies()).Distinct().ToList();

        public void UpdatePreview()
        {
            foreach (var container in LedContainers)
            {
                container.UpdatePreview();
            }
        }
    }
}
