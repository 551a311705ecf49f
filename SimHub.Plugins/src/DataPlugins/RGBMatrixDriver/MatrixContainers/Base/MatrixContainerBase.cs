using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    /// <summary>The matrix effects that hold others, and the matrix profile itself.</summary>
    public interface IMatrixContainerGroup
    {
        ObservableCollection<MatrixContainerBase> LedContainers { get; }
        bool RequireBackgroundClear();
    }

    /// <summary>A matrix effect that shows the content of something else (an included profile).</summary>
    public interface IContainerChilds
    {
        void Expand();
        void Collapse();
    }

    /// <summary>A matrix group that enables its content on a condition.</summary>
    public interface IConditionalGroup
    {
    }

    /// <summary>A matrix group that transforms its content.</summary>
    public interface IEffectGroup
    {
    }

    /// <summary>
    /// One matrix effect of a profile: when enabled and active for the game data, it draws its pixels into
    /// its target matrix (StartPositionMatrix) at StartPositionX/StartPositionY (all 1-based).
    /// </summary>
    public abstract class MatrixContainerBase : EditableBase
    {
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private bool isEnabled = true;
        private string description;
        private int startPositionX = 1;
        private int startPositionY = 1;
        private int startPositionMatrix = 1;
        private RGBMatrixProfile parentProfile;

        public event EventHandler ParentChanged;

        public bool IsEnabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }

        public string Description
        {
            get => description;
            set { if (description == value) return; description = value; OnPropertyChanged(nameof(Description)); }
        }

        public int StartPositionX
        {
            get => startPositionX;
            set { if (startPositionX == value) return; startPositionX = value; OnPropertyChanged(nameof(StartPositionX)); }
        }

        public int StartPositionY
        {
            get => startPositionY;
            set { if (startPositionY == value) return; startPositionY = value; OnPropertyChanged(nameof(StartPositionY)); }
        }

        public int StartPositionMatrix
        {
            get => startPositionMatrix;
            set { if (startPositionMatrix == value) return; startPositionMatrix = value; OnPropertyChanged(nameof(StartPositionMatrix)); }
        }

        public bool EditorExpanded { get; set; }

        /// <summary>The group (or profile) whose LedContainers holds the effect.</summary>
        [JsonIgnore]
        public IMatrixContainerGroup Parent { get; internal set; }

        private bool isSelected;

        /// <summary>Whether the effect is selected in the editor list (for the bulk actions).</summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get => isSelected;
            set { if (isSelected == value) return; isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        /// <summary>Shows where the effect's pixels start.</summary>
        public void ShowPosition()
        {
            _ = SimHub.Plugins.Styles.SHMessageBox.Show($"This effect starts on matrix {StartPositionMatrix}, column {StartPositionX}, row {StartPositionY}.", Description ?? ContainerType, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>The effect's type name, by which LedContainerJsonConverter reads a pasted or saved effect back.</summary>
        public string ContainerType => GetType().Name;

        [JsonIgnore]
        public bool ForceActive { get; set; }

        [JsonIgnore]
        public virtual bool CanForceActive { get; set; }

        /// <summary>The device kind the effect draws on, given by its profile.</summary>
        [JsonIgnore]
        public DeviceKind DeviceKind { get; private set; } = DeviceKind.Matrix8x8;

        /// <summary>The pixels the effect gave on the last update.</summary>
        [JsonIgnore]
        public MultiMatrixResult LastMatrixResult { get; set; }

        [JsonIgnore]
        public RGBMatrixProfile ParentProfile
        {
            get => parentProfile;
            internal set
            {
                if (parentProfile == value) return;
                parentProfile = value;
                ParentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [JsonIgnore]
        public virtual UserControl MainLedsEditor => null;

        [JsonIgnore]
        public virtual Control SecondaryGroupEditor => null;

        public static int GetDeviceColumns(DeviceKind deviceKind) => DeviceKindMetadata.Get(deviceKind).Columns;

        public static int GetDeviceRows(DeviceKind deviceKind) => DeviceKindMetadata.Get(deviceKind).Rows;

        protected abstract bool IsActive(LedsGameData data);

        public virtual bool RequireBackgroundClear() => false;

        /// <summary>Defaults of a freshly created or reset effect for the device kind.</summary>
        public abstract void LoadDefaultSettings(DeviceKind deviceKind);

        public void LoadDefaultSettings() => LoadDefaultSettings(DeviceKind);

        public virtual void SetDeviceKind(DeviceKind deviceKind)
        {
            DeviceKind = deviceKind;
            SetDeviceKindInternal(deviceKind);
        }

        protected abstract void SetDeviceKindInternal(DeviceKind deviceKind);

        /// <summary>The empty result the effect draws into: its target matrix, placed at its start position.</summary>
        public virtual MultiMatrixResult CreateResult(bool isEnabled) =>
            MatrixResultFactory.CreateResult(StartPositionX - 1, StartPositionY - 1, StartPositionMatrix - 1);

        public virtual MultiMatrixResult SetResultBase(LedsGameData data, MultiMatrixResult result, List<RGBMatrixProfile> includedFrom) => result;

        /// <summary>
        /// The effect's pixels for this frame: an empty result when the effect or its parent is disabled or the
        /// effect is not active.
        /// </summary>
        public virtual MultiMatrixResult GetResult(LedsGameData data, bool isEnabled, List<RGBMatrixProfile> includedFrom)
        {
            var result = CreateResult(isEnabled);
            if (isEnabled && IsEnabled && (ForceActive || IsActive(data)))
            {
                result = SetResultBase(data, result, includedFrom);
            }

            LastMatrixResult = result;
            return result;
        }

        public virtual List<RGBMatrixProfile> GetDependencies() => new List<RGBMatrixProfile>();

        public void Enable() => IsEnabled = true;

        public MatrixContainerBase Clone()
        {
            var clone = (MatrixContainerBase)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this, JsonSettings), GetType(), JsonSettings);
            clone.ParentProfile = ParentProfile;
            clone.SetDeviceKind(DeviceKind);
            return clone;
        }

        /// <summary>Colours of a restricted colour set device stay within that set.</summary>
        public virtual void CheckRestrictedColorSetIntegrity()
        {
        }

        protected void OnPropertyChangedWithoutRecalculation(string propertyName) => OnPropertyChanged(propertyName);
    }

    /// <summary>Matrix effect that merges its children's pixels and passes the combined result to SetResultBase.</summary>
    public abstract class GroupContainerBase : MatrixContainerBase, IMatrixContainerGroup, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        protected GroupContainerBase()
        {
            LedContainers.CollectionChanged += (s, e) => AttachChildren();
            ParentChanged += (s, e) => AttachChildren();
        }

        private void AttachChildren()
        {
            foreach (var child in LedContainers)
            {
                child.ParentProfile = ParentProfile;
                child.Parent = this;
                child.SetDeviceKind(DeviceKind);
            }
        }

        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        public ObservableCollection<MatrixContainerBase> LedContainers { get; } = new ObservableCollection<MatrixContainerBase>();

        public override void SetDeviceKind(DeviceKind deviceKind)
        {
            base.SetDeviceKind(deviceKind);
            AttachChildren();
        }

        protected override void SetDeviceKindInternal(DeviceKind deviceKind)
        {
        }

        public override void LoadDefaultSettings(DeviceKind deviceKind)
        {
        }

        protected override UserControl GetEditControl() => null;

        public override MultiMatrixResult GetResult(LedsGameData data, bool isEnabled, List<RGBMatrixProfile> includedFrom)
        {
            var active = isEnabled && IsEnabled && (ForceActive || IsActive(data));
            var childs = this.GetGroupResult(data, active, includedFrom);
            LastMatrixResult = active ? SetResultBase(data, childs, includedFrom) : childs;
            return LastMatrixResult;
        }

        public override List<RGBMatrixProfile> GetDependencies() => LedContainers.SelectMany(i => i.GetDependencies()).Distinct().ToList();

        public void DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            dropInfo.Effects = dropInfo.Data is MatrixContainerBase ? System.Windows.DragDropEffects.Move : System.Windows.DragDropEffects.None;
        }

        public void DragEnter(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
        }

        public void DragLeave(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
        }

        public void Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            if (!(dropInfo.Data is MatrixContainerBase item) || item == this) return;
            LedContainers.Remove(item);
            LedContainers.Insert(Math.Min(dropInfo.InsertIndex, LedContainers.Count), item);
        }
    }
}
