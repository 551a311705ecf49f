/*
 * Holds one ShakeIt profile: its effect containers, gain, calibration ratio, optional output
 * manager and settings store. Json.NET writes it, with JsonIgnore and the ShouldSerialize methods
 * deciding what is left out. The profile is also the WPF drag-drop source and target for its
 * containers; it hands most calls to the GongSolutions default handlers but builds the drag
 * payload itself in StartDrag. Any change to the container collection arms a quarter-second
 * DispatcherTimer whose tick posts a single EffectsContainersListChanged call to Settings. Gain
 * reads and writes go to the profile or to Settings depending on UseProfileGain.
 */
using System;
using System.Linq;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Windows;
using System.Windows.Controls;
using TaltaZa;
using Newtonsoft.Json;
using WelraLix;
using System.ComponentModel;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using System.Windows.Data;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    public class ShakeItProfile : ProfileBase<ShakeItProfile, ShakeItSettings>, IContainerGroup, IDropTarget, IDragSource
    {
        public AbstractSettingsStore SettingsStore { get; } = new AbstractSettingsStore();
        [JsonIgnore]
        public NCalcEngineBase Engine { get => _Engine;
            private set
            {
                if (Equals(_Engine, value)) return;
                _Engine = value;
                RaisePropertyChanged(PropertyNames.Engine);
            } }
        private NCalcEngineBase _Engine = new NCalcEngineBase();
        /// <summary>
        /// The collection is get-only, so the instance is never replaced and the CollectionChanged
        /// handler attached in the constructor stays in force. Entries are read and written through
        /// the custom converter.
        /// </summary>
        [JsonConverter(typeof(EffectsContainersListJsonConverter))]
        public ObservableCollection<EffectsContainerBase> EffectsContainers { get; } = new ObservableCollection<EffectsContainerBase>();

        /// <summary>
        /// Json.NET finds this method by naming convention; an empty store is left out of the JSON
        /// entirely.
        /// </summary>
        public bool ShouldSerializeSettingsStore() => SettingsStore.Settings.Any();

        private DefaultDropHandler dropHandler = new DefaultDropHandler();
        private DefaultDragHandler dragHandler = new DefaultDragHandler();

        void IDropTarget.DragEnter(IDropInfo dropInfo) => dropHandler.DragEnter(dropInfo);

        void IDropTarget.DragLeave(IDropInfo dropInfo) => dropHandler.DragLeave(dropInfo);

        void IDragSource.DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo) => dragHandler.DragDropOperationFinished(operationResult, dragInfo);

        /// <summary>
        /// Copies only the descriptive, gain, calibration and flag fields; containers and the
        /// output manager stay as they are. The comparison is taken before the assignment, because
        /// afterwards the two values would always match. Going from false to true, for example,
        /// makes it dirty and clears Settings.CurrentOutputManager.
        /// </summary>
        public override void CopyProfilePropertiesFrom(ShakeItProfile p)
        {
            var outputManagerDirty = IncludeOutputSettingsInProfile != p.IncludeOutputSettingsInProfile;
            GameCode = p.GameCode;
            Description = p.Description;
            UseProfileGain = p.UseProfileGain;
            IncludeOutputSettingsInProfile = p.IncludeOutputSettingsInProfile;
            UnmuteEffectsAfterSimhubRestart = p.UnmuteEffectsAfterSimhubRestart;
            AutoCalibrationRatio = p.AutoCalibrationRatio;
            if (outputManagerDirty && Settings != null)
            {
                Settings.CurrentOutputManager = null;
            }
        }
 
        [JsonConverter(typeof(OutputManagerJsonConverter))]
        public IOutputManager OutputManager
        {
            get => _OutputManager;
            set
            {
                if (Equals(_OutputManager, value)) return;
                _OutputManager = value;
                RaisePropertyChanged(PropertyNames.OutputManager);
            }
        }

        /// <summary>
        /// The output manager is written to the profile JSON only while
        /// IncludeOutputSettingsInProfile is true.
        /// </summary>
        public bool ShouldSerializeOutputManager() => IncludeOutputSettingsInProfile;

        public bool IncludeOutputSettingsInProfile
        {
            get => _IncludeOutputSettingsInProfile;

            set
            {
                if (_IncludeOutputSettingsInProfile == value) return;
                _IncludeOutputSettingsInProfile = value;
                RaisePropertyChanged(PropertyNames.IncludeOutputSettingsInProfile);
            }
        }
        private IOutputManager _OutputManager;
        private bool _IncludeOutputSettingsInProfile;

        public bool CanStartDrag(IDragInfo dragInfo) => dragHandler.CanStartDrag(dragInfo);
        public bool UnmuteEffectsAfterSimhubRestart
        {
            get => _UnmuteEffectsAfterSimhubRestart;
            set
            {
                if (_UnmuteEffectsAfterSimhubRestart == value) return;
                _UnmuteEffectsAfterSimhubRestart = value;
                RaisePropertyChanged(PropertyNames.UnmuteEffectsAfterSimhubRestart);
            }
        }
        private bool _UnmuteEffectsAfterSimhubRestart = true;

        /// <summary>
        /// Every container that is selected or among the dragged source items is taken, in
        /// collection order. One match puts that one-element list in Data, and several put a
        /// dynamically typed list there; with 3 selected plus 1 dragged, 4 go into the typed list.
        /// With none, Data is not assigned, and Effects is None whenever Data is null.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            var dragItems = dragInfo.SourceItems.Cast<object>().ToList();
            var validatedItems = EffectsContainers.Where(i => i.IsSelected || dragItems.Contains(i)).ToList();
            var validatedCount = validatedItems.Count();
            if (validatedCount == 1)
                dragInfo.Data = validatedItems;
            else if (validatedCount > 1)
                dragInfo.Data = TypeUtilities.CreateDynamicallyTypedList(validatedItems);

            dragInfo.Effects = dragInfo.Data != null ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
        }

        void IDropTarget.DragOver(IDropInfo dropInfo) => dropHandler.DragOver(dropInfo);

        void IDropTarget.Drop(IDropInfo dropInfo) => dropHandler.Drop(dropInfo);

        public void Dropped(IDropInfo dropInfo) => dragHandler.Dropped(dropInfo);

        public void DragCancelled() => dragHandler.DragCancelled();

        public bool TryCatchOccurredException(Exception exception) => dragHandler.TryCatchOccurredException(exception);

        /// <summary>
        /// The view is built on first access and then reused. Live filtering on IsEnabled drops or
        /// restores a container in the view as soon as its IsEnabled changes, with no manual
        /// refresh.
        /// </summary>
        [JsonIgnore]
        public ICollectionView ActiveEffectsContainers
        {
            get
            {
                if (_ActiveEffectsContainers == null)
                {
                    _ActiveEffectsContainers = new CollectionViewSource { Source = EffectsContainers };
                    _ActiveEffectsContainers.IsLiveFilteringRequested = true;
                    _ActiveEffectsContainers.LiveFilteringProperties.Add(nameof(EffectsContainerBase.IsEnabled));
                    _ActiveEffectsContainers.View.Filter = new Predicate<object>(
                      o => (o as EffectsContainerBase).IsEnabled);
                }
                return _ActiveEffectsContainers.View;
            }
        }

        /// <summary>
        /// Guards ExportPropertyDirty so that writers and readers holding this lock see a
        /// consistent flag.
        /// </summary>
        [JsonIgnore]
        public object ExportLock { get; } = new object();

        private CollectionViewSource _ActiveEffectsContainers;
        private int _AutoCalibrationRatio =100;
        private DispatcherTimer DispatcherTimer;
        private double _GlobalGain = 50;
        private bool _UseProfileGain;
        /// <summary>
        /// Starts true, so a new profile reports its export properties as dirty until something
        /// clears the flag.
        /// </summary>
        private bool _ExportPropertyDirty =  true;

        /// <summary>
        /// The timer is created through Dispatcher.Invoke, so it belongs to the application
        /// dispatcher even when the profile is built on another thread. Invoke blocks until the
        /// timer exists, so the field is set before the constructor returns.
        /// </summary>
        public ShakeItProfile() : base()
        {
            EffectsContainers.CollectionChanged += EffectsContainers_CollectionChanged;
            Application.Current.Dispatcher.Invoke(() =>
            {
                DispatcherTimer = new DispatcherTimer();
                DispatcherTimer.Interval = TimeSpan.FromSeconds(0.25);
                DispatcherTimer.Tick += DispatcherTimer_Tick;
            });
        }

        /// <summary>
        /// Stored under the JSON key AutoCalibrationRatio2 rather than the property name; defaults
        /// to 100.
        /// </summary>
        [JsonProperty("AutoCalibrationRatio2")]
        public int AutoCalibrationRatio
        {
            get => _AutoCalibrationRatio;
            set
            {
                if (_AutoCalibrationRatio == value) return;
                _AutoCalibrationRatio = value;
                RaisePropertyChanged(PropertyNames.AutoCalibrationRatio);
            }
        }

        /// <summary>
        /// The tick turns the timer off, so each arming gives at most one call. The call is posted
        /// to the dispatcher and skipped while Settings is null.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            Settings?.EffectsContainersListChanged(this));

            DispatcherTimer.IsEnabled = false;
        }

        /// <summary>
        /// Any add, remove, move or replace re-runs SetChildsInfos and then arms the timer for a
        /// deferred list-changed notification.
        /// </summary>
        private void EffectsContainers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.SetChildsInfos();
            RefreshOutputChannels();
        }

        /// <summary>
        /// Calls made while the timer is already running leave one pending tick, so several changes
        /// within 0.25 s end in a single EffectsContainersListChanged call.
        /// </summary>
        public void RefreshOutputChannels()
        {
            DispatcherTimer.IsEnabled = true;
        }

        /// <summary>
        /// The container's JSON goes to the clipboard under the custom "SHEffect" format, which
        /// PasteEffect reads back.
        /// </summary>
        public void CopyEffect(EffectsContainerBase effectsContainerBase)
        {
            var clone = effectsContainerBase.ToJson(false);
            Clipboard.SetData("SHEffect", clone);
        }

        /// <summary>
        /// Reads straight from Settings, so Settings must be set before this is used, including
        /// from AddEffect, AddGroup and PasteEffect.
        /// </summary>
        public OutputMode OutputMode { get => Settings.OutputMode; }

        /// <summary>
        /// Also raises EffectiveGlobalGain, because that value is derived from this one when
        /// UseProfileGain is true.
        /// </summary>
        public double GlobalGain
        {
            get => _GlobalGain;
            set
            {
                if (_GlobalGain == value) return;
                _GlobalGain = value;
                RaisePropertyChanged(PropertyNames.EffectiveGlobalGain);
                RaisePropertyChanged(PropertyNames.GlobalGain);
            }
        }

        /// <summary>
        /// Switching the flag changes which gain EffectiveGlobalGain reports, so both names are
        /// raised.
        /// </summary>
        public bool UseProfileGain
        {
            get => _UseProfileGain;
            set
            {
                if (_UseProfileGain == value) return;
                _UseProfileGain = value;
                RaisePropertyChanged(PropertyNames.EffectiveGlobalGain);
                RaisePropertyChanged(PropertyNames.UseProfileGain);
            }
        }

        /// <summary>
        /// With UseProfileGain false, reads and writes go to Settings.GlobalGain, and the profile's
        /// own GlobalGain, 50 by default, stays unchanged. Writing the current effective value
        /// returns early and raises nothing.
        /// </summary>
        [JsonIgnore]
        public double EffectiveGlobalGain
        {
            get => UseProfileGain ? GlobalGain : Settings.GlobalGain;
            set
            {
                if (EffectiveGlobalGain == value) return;
                if (UseProfileGain)
                    GlobalGain = value;
                else
                    Settings.GlobalGain = value;
                RaisePropertyChanged(PropertyNames.EffectiveGlobalGain);
            }
        }

        /// <summary>
        /// Each access builds a new control instance.
        /// </summary>
        public override Control ProfileContentControl => new UI.Profiles.ShakeITProfileProperties();
        /// <summary>
        /// The container is created from ContainerType through its parameterless constructor and
        /// fully configured before it is added. Adding it last means the collection-change handling
        /// and the timer see a finished effect.
        /// </summary>
        public void AddEffect(EffectFactory effect, bool enabled = true)
        {
            var newEffect = Activator.CreateInstance(effect.ContainerType) as EffectsContainerBase;
            newEffect.IsEnabled = enabled;
            newEffect.Description = effect.Description.Value;
            newEffect.SetDefaults(OutputMode);
            newEffect.LoadDefaultSettings();
            newEffect.LoadDefaultPlatformSettings(this, Settings);
            this.EffectsContainers.Add(newEffect);
        }

        /// <summary>
        /// A group gets an expanded editor and a localized description, and only SetDefaults; no
        /// default or platform settings are loaded.
        /// </summary>
        public void AddGroup(bool enabled = true)
        {
            var newEffect = new GroupContainer();
            newEffect.IsEnabled = enabled;
            newEffect.EditorExpanded = true;
            newEffect.Description = SLoc.GetValue("ShakeItSettings_EffectsGroup");
            newEffect.SetDefaults(OutputMode);
            this.EffectsContainers.Add(newEffect);
        }
        /// <summary>
        /// A new ContainerId is assigned so that the pasted copy does not share an id with the
        /// container it was copied from.
        /// </summary>
        internal void PasteEffect()
        {
            var effect = JsonConvert.DeserializeObject<EffectsContainerBase>(Clipboard.GetData("SHEffect") as string);
            effect.ContainerId = Guid.NewGuid();
            effect.SetDefaults(OutputMode);
            this.EffectsContainers.Add(effect);
        }

        /// <summary>
        /// Sets the flag under ExportLock so it is never changed while another holder of the lock
        /// is reading it.
        /// </summary>
        internal void OnExportPropertyStructureChanged()
        {
            lock(ExportLock)
            {
                ExportPropertyDirty = true;
            }
        }

        [JsonIgnore]
        public bool ExportPropertyDirty
        {
            get => _ExportPropertyDirty;
            set
            {
                if (_ExportPropertyDirty == value) return;
                _ExportPropertyDirty = value;
                RaisePropertyChanged(PropertyNames.ExportPropertyDirty);
            }
        }
    }
}
