using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.BrightnessControl;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.ProfilesCommon;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings
{
    /// <summary>
    /// An RGB matrix profile: its effects, merged from the first to the last, give the pixels of each matrix.
    /// Formulas of its effects read the game data through NcalcEngine.
    /// </summary>
    public class RGBMatrixProfile : ProfileBase<RGBMatrixProfile, MatrixSettings>, IMatrixContainerGroup
    {
        public RGBMatrixProfile()
        {
            LedContainers.CollectionChanged += (s, e) => AttachContainers();
        }

        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        public ObservableCollection<MatrixContainerBase> LedContainers { get; } = new ObservableCollection<MatrixContainerBase>();

        [JsonIgnore]
        public NCalcEngineBase NcalcEngine { get; } = new NCalcEngineBase();

        [JsonIgnore]
        public DeviceKind DeviceKind { get; private set; } = DeviceKind.Matrix8x8;

        /// <summary>The pixels the profile gave on the last update.</summary>
        [JsonIgnore]
        public MultiMatrixResult LastMatrixResult { get; set; }

        /// <summary>The brightness of the device (settings) that this profile drives.</summary>
        [JsonIgnore]
        public DoubleBrightnessPreset EffectiveGlobalBrightnessPreset => Settings?.GlobalBrightnessPreset ?? new DoubleBrightnessPreset(100, null, 100);

        /// <summary>Brightness in percent.</summary>
        [JsonIgnore]
        public double EffectiveGlobalBrightness => EffectiveGlobalBrightnessPreset.BrightnessPercent;

        [JsonIgnore]
        public override Control ProfileContentControl => null;

        public bool RequireBackgroundClear() => false;

        private void AttachContainers()
        {
            foreach (var container in LedContainers)
            {
                container.ParentProfile = this;
                container.Parent = this;
                container.SetDeviceKind(DeviceKind);
            }
        }

        /// <summary>Computes the pixels of every matrix from the game data.</summary>
        public MultiMatrixResult GetResult(LedsGameData data)
        {
            LastMatrixResult = this.GetGroupResult(data, true, new List<RGBMatrixProfile>());
            return LastMatrixResult;
        }

        public void SetDeviceKind(DeviceKind deviceKind)
        {
            DeviceKind = deviceKind;
            AttachContainers();
        }

        /// <summary>Keeps the colours of a restricted colour set device (TM1638) within that set.</summary>
        public void CheckTM1638ColorIntegrity()
        {
            if (Settings?.IsRestrictedColorSet != true) return;
            foreach (var container in this.GetAllContainers(true))
            {
                container.CheckRestrictedColorSetIntegrity();
            }
        }

        /// <summary>A new effect of the factory's type for this profile's device.</summary>
        public MatrixContainerBase CreateEffect(RGBContainerFactory factory, bool loadDefaultSettings)
        {
            var container = (MatrixContainerBase)Activator.CreateInstance(factory.ContainerType);
            container.ParentProfile = this;
            container.SetDeviceKind(DeviceKind);
            if (loadDefaultSettings)
            {
                container.LoadDefaultSettings(DeviceKind);
            }

            return container;
        }

        /// <summary>Adds a new effect of the factory's type, with its defaults, at the end of the profile.</summary>
        public void AddEffect(RGBContainerFactory factory, bool enabled = true)
        {
            var container = CreateEffect(factory, true);
            container.IsEnabled = enabled;
            container.EditorExpanded = true;
            LedContainers.Add(container);
        }

        /// <summary>Adds an empty effect group at the end of the profile.</summary>
        public void AddGroup(bool enabled = true)
        {
            LedContainers.Add(new GroupContainer { IsEnabled = enabled, EditorExpanded = true });
        }

        /// <summary>Adds the effect that CopyLeds put on the clipboard ("SHLeds" format).</summary>
        public void PasteEffect()
        {
            var container = JsonConvert.DeserializeObject<MatrixContainerBase>(System.Windows.Clipboard.GetData("SHLeds") as string, new Utilities.LedContainerJsonConverter());
            LedContainers.Add(container);
        }

        /// <summary>Ends every effect's forced display, so each shows again by its own condition.</summary>
        public void ClearForceActive()
        {
            foreach (var container in this.GetAllContainers(true))
            {
                container.ForceActive = false;
            }
        }

        public List<RGBMatrixProfile> GetDependencies() => LedContainers.SelectMany(i => i.GetDependencies()).Distinct().ToList();

        /// <summary>Tells the previews that the last pixels changed.</summary>
        public void UpdatePreview() => RaisePropertyChanged(this, nameof(LastMatrixResult));

        public override void CopyProfilePropertiesFrom(RGBMatrixProfile p)
        {
            LedContainers.Clear();
            foreach (var container in p.LedContainers)
            {
                LedContainers.Add(container.Clone());
            }
        }

        public override void OnDeserialized()
        {
            base.OnDeserialized();
            AttachContainers();
        }
    }
}
