using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using static SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS.RepeatMode;

using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using SimHub.Plugins.SettingsBuilderModule;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    /// <summary>
    /// Led section for an 8x8 matrix; it only carries the descriptor reference from the base class.
    /// </summary>
    public class Matrix8x8Section : FeatureBase
    {
        public Matrix8x8Section(DescriptorContent descriptor) : base(descriptor)
        {
        }
    }

#if SECOND_COPY // second copy of ScreenFeature, built from Screens/ScreenFeature.cs
    /// <summary>
    /// Implemented this way to get the correct Json serialization, because only one type "ScreenDescriptorBase" was serialized
    /// instead of the selected type
    /// </summary>
    public class ScreenFeature : FeatureBase
    {
        /// <summary>
        /// Starts as NoScreen rather than null, so ScreenModel reads Undefined until a screen is
        /// chosen.
        /// </summary>
        private ScreenDescriptorBase _screenDescriptor = new NoScreen();

        public ScreenFeature(DescriptorContent descriptor) : base(descriptor)
        {
        }

        public ScreenDescriptorBase ScreenDescriptor
        {
            get => _screenDescriptor;
            set
            {
                // Both ScreenModel and ScreenDescriptor are notified because ScreenModel is
                // derived from the descriptor.
                if (Equals(_screenDescriptor, value))
                {
                    return;
                }

                _screenDescriptor = value;
                Notify(nameof(ScreenModel));
                Notify(nameof(ScreenDescriptor));
            }
        }

        /// <summary>
        /// Not serialized: the model is recovered from the descriptor's concrete type, which the
        /// abstract converter restores.
        /// </summary>
        [JsonIgnore]
        public ScreenModel ScreenModel
        {
            get => ScreenDescriptor?.ScreenModel ?? ScreenModel.Undefined;
            set
            {
                if (ScreenModel == value)
                {
                    return;
                }

                // Choosing a model always replaces the descriptor with a fresh one, so rotation
                // and touch settings of the previous screen are lost.
                ScreenDescriptor = value switch
                {
                    ScreenModel.Dalratra => new DalratraScreen(),
                    ScreenModel.USBD480 => new Registry.DescriptorBuilder.USBD480Screen(),
                    ScreenModel.HDMI => new HDMIScreen(),
                    _ => new NoScreen(),
                };
                Notify(nameof(ScreenModel));
            }
        }

        /// <summary>
        /// The screen descriptor is written to JSON only while the screen feature is enabled.
        /// </summary>
        public bool ShouldSerializeScreenDescriptor() => IsEnabled;
    }

#endif
    /// <summary>
    /// l'ordre est décroissant (cf [stored] comment dans layout), principe pour la construction en bitmapdisplay#GetWords :
    /// Ex10 ... Ex1 RPM BarLeds LeftMatrixLedItem ... BottomMatrixLedItem
    /// </summary>
    public partial class LedsFeature : FeatureBase
    {
        /// <summary>
        /// Holds the logical led sections and the physical mapping that feed them; all are created
        /// once in the constructor and never replaced.
        /// </summary>
        private bool isIndividualLedsSectionEnabled;

        public LedsFeature(DescriptorContent descriptor) : base(descriptor)
        {
            LogicalTelemetryLeds = new(descriptor);
            LogicalExtraSection = new(descriptor);
            LogicalButtonsSection = new(descriptor);
            Matrix8x8Section = new(descriptor);
            PhysicalLedsMappings = new(descriptor);
        }

        public bool IsIndividualLedsSectionEnabled
        {
            get => isIndividualLedsSectionEnabled;
            set
            {
                if (isIndividualLedsSectionEnabled == value)
                {
                    return;
                }

                isIndividualLedsSectionEnabled = value;
                Notify(nameof(IsIndividualLedsSectionEnabled));
            }
        }

        /// <summary>
        ///  physical dalratra leds to associate
        /// </summary>
        public PhysicalMappings PhysicalLedsMappings { get; }

        /// <summary>
        /// Telemetry leds
        /// </summary>
        public LedSection LogicalTelemetryLeds { get; }

        /// <summary>
        /// Extra leds
        /// </summary>
        public LedSection LogicalExtraSection { get; }

        /// <summary>
        /// Buttons leds
        /// </summary>
        public ButtonsSection LogicalButtonsSection { get; }

        /// <summary>
        /// Matrix leds
        /// </summary>
        public Matrix8x8Section Matrix8x8Section { get; }

    }

#if SECOND_COPY // older hardware interface (lacks the abstract members of HardwareInterfaceBase; nothing names it); second copies of ScreenDescriptorBase, USBScreenDescriptorBase, NoScreen, DalratraScreen, USBD480Screen and HDMIScreen, built from Screens/
    /// <summary>
    /// Dalratra leds
    /// </summary>
    public class LedsDalratraPassThrough : HardwareInterfaceBase
    {
        public LedsDalratraPassThrough()
        {

        }
    }

    /// <summary>
    /// The abstract converter restores the concrete subclass, with NoScreen as the fallback type;
    /// TypeName is serialized for it.
    /// </summary>
    [JsonConverter(typeof(AbstractConverter<ScreenDescriptorBase, NoScreen>))]
    public abstract class ScreenDescriptorBase : IAbstractSerialize, INotifyPropertyChanged
    {
        [JsonIgnore]
        public abstract ScreenModel ScreenModel { get; }

        public string TypeName => GetType().Name;

        /// <summary>
        /// Creates the device for this screen; only called when a model other than Undefined is
        /// selected.
        /// </summary>
        internal abstract CompositableDeviceInstance Create();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }


    /// <summary>
    /// Common settings for USB screens: a default rotation and whether touch is disabled.
    /// </summary>
    [JsonConverter(typeof(AbstractConverter<ScreenDescriptorBase, NoScreen>))]
    public abstract class USBScreenDescriptorBase : ScreenDescriptorBase
    {
        private ScreenRotation _defaultScreenRotation;
        private bool _disableTouch;

        public ScreenRotation DefaultScreenRotation
        {
            get => _defaultScreenRotation;
            set
            {
                if (_defaultScreenRotation == value)
                {
                    return;
                }

                _defaultScreenRotation = value;
                Notify(nameof(DefaultScreenRotation));
            }
        }

        public bool DisableTouch
        {
            get => _disableTouch;
            set
            {
                if (_disableTouch == value)
                {
                    return;
                }

                _disableTouch = value;
                Notify(nameof(DisableTouch));
            }
        }
    }

    public class NoScreen : ScreenDescriptorBase
    {
        [JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.Undefined;
        internal override CompositableDeviceInstance Create()
        {
            throw new NotSupportedException();
        }
    }

    public class DalratraScreen : USBScreenDescriptorBase
    {
        private int _modelIdentifier;
        private bool _hasModelIdentifier;

        [JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.Dalratra;

        public int ModelIdentifier
        {
            get => _modelIdentifier;
            set
            {
                if (_modelIdentifier == value)
                {
                    return;
                }

                _modelIdentifier = value;
                Notify(nameof(ModelIdentifier));
            }
        }
        public bool HasModelIdentifier
        {
            get => _hasModelIdentifier;
            set
            {
                if (_hasModelIdentifier == value)
                {
                    return;
                }

                _hasModelIdentifier = value;
                Notify(nameof(HasModelIdentifier));
            }
        }

        internal override CompositableDeviceInstance Create()
        {
            // With touch disabled the no-touch settings type is used, still hosted in a device
            // typed on the Dalratra settings; the rotation is cast across enum types, so their
            // values must line up.
            return !DisableTouch
                ? new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.DALRATRASettings>(new OutputPlugins.GraphicalDash.DALRATRASettings()
                {
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation
                })
                : new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<OutputPlugins.GraphicalDash.DALRATRASettings>(new OutputPlugins.GraphicalDash.NoTouchDALRATRASettings()
                {
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation
                });
        }

    }

    public class USBD480Screen : USBScreenDescriptorBase
    {
        [JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.USBD480;

        internal override CompositableDeviceInstance Create()
        {
            // Unlike Dalratra, each touch choice here gets its own device generic type.
            return !DisableTouch
                ? new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLeds()
                {
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation
                })
                : new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<USBD480SettingsNoLedsNoTouch>(new USBD480SettingsNoLedsNoTouch()
                {
                    ScreenRotation = (OutputPlugins.GraphicalDash.ScreenRotation)DefaultScreenRotation
                });
        }
    }

    public class HDMIScreen : ScreenDescriptorBase
    {
        [JsonIgnore]
        public override ScreenModel ScreenModel => ScreenModel.HDMI;

        internal override CompositableDeviceInstance Create()
        {
            // A monitor screen has no rotation or touch options; controls override is always
            // forced on.
            return new OutputPlugins.GraphicalDash.MonitorDevice.DashMonitorDevice()
            {
                ForceControlsOverride = true,
            };
        }
    }

#endif
    /// <summary>
    /// Button led section; the led count is the number of buttons, and each button's id is its
    /// position in Items.
    /// </summary>
    public class ButtonsSection : LedSection
    {
        private bool deserializing = false;
        private bool isButtonEditorEnabled;

        /// <summary>
        /// Renumbering is suspended while JSON fills Items, then done once when deserialization
        /// completes.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            deserializing = true;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            deserializing = false;
            UpdateCollection();
        }

        [JsonIgnore]
        private List<ButtonDescription> ItemsPool { get; } = new List<ButtonDescription>();

        public ObservableCollection<ButtonDescription> Items { get; } = new ObservableCollection<ButtonDescription>();

        public ButtonsSection(DescriptorContent descriptor) : base(descriptor)
        {
            Items.CollectionChanged += Items_CollectionChanged;
            // The editor picture is stored as buttoneditor.png in the descriptor, with 1000 passed
            // as its size parameter.
            EditorPicture = new(descriptor, "buttoneditor.png", 1000);
        }

        /// <summary>
        /// Initialise du bazar ou c'est parce que c'est de l'UI.Binding
        /// </summary>
        private void Items_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateCollection();
        }

        private bool UpdateCollection()
        {
            if (deserializing)
            {
                return false;
            }

            var buttonIndex = 0;

            foreach (var item in Items)
            {
                item.ButtonId = buttonIndex++;
            }

            // Grows the pool to at least Items.Count, filling new slots from Items or with fresh
            // buttons.
            ItemsPool.SetSize(Math.Max(ItemsPool.Count, Items.Count),
                (i) => Items.ItemAtIndexOrDefault(i) ?? new ButtonDescription());

            for (int i = 0; i < Items.Count; i++)
            {
                ItemsPool[i] = Items[i];
            }
            return true;
        }

        /// <summary>
        /// Enable buttons editor tab in Builder Main window
        /// </summary>
        public bool IsButtonEditorEnabled
        {
            get => isButtonEditorEnabled;
            set
            {
                if (isButtonEditorEnabled == value)
                {
                    return;
                }

                isButtonEditorEnabled = value;
                Notify(nameof(IsButtonEditorEnabled));
            }
        }

        [JsonIgnore]
        public override int LedCount => Items.Count;

        /// <summary>
        /// The button descriptions hold no colour, so each button's default colour is off (black).
        /// </summary>
        public System.Drawing.Color[] GetDefaultColors() => Items.Select(i => System.Drawing.Color.Black).ToArray();
        public PictureWrapper EditorPicture { get; }

        private ButtonDescription ItemAtIndex(int i)
        {
            return ItemsPool.ItemAtIndexOrDefault(i) ?? throw new Exception();
        }
    }

    /// <summary>
    /// A section of rgb leds
    /// </summary>
    public class LedSection : FeatureBase
    {
        private string titleOverride;
        /// <summary>
        /// New sections default to 10 leds.
        /// </summary>
        private int ledCount = 10;

        public LedSection(DescriptorContent descriptor) : base(descriptor)
        {
        }

        /// <summary>
        /// How the section's leds are grouped (none when null).
        /// </summary>
        public SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules.LedSplit LedSplit { get; set; }

        /// <summary>
        /// Change title found in translations, when null or whitespace, translation is used
        /// </summary>
        public string TitleOverride
        {
            get => titleOverride;
            set
            {
                if (string.Equals(titleOverride, value, StringComparison.Ordinal))
                {
                    return;
                }

                titleOverride = value;
                Notify(nameof(TitleOverride));
            }
        }

        /// <summary>
        /// Gets or sets the number of leds in the section
        /// </summary>

        public virtual int LedCount
        {
            get => ledCount;
            set
            {
                if (ledCount == value)
                {
                    return;
                }

                ledCount = value;
                Notify(nameof(LedCount));
            }
        }
    }

    /// <summary>
    /// Where the dalratra hardware leds are mapped to logical leds
    /// </summary>
    public partial class PhysicalMapping : INotifyPropertyChanged
    {
        private PhysicalMapping _sourceRepeatMapping = null;
        private int _physicalIndex;

        private SourceRole sourceRole = SourceRole.Telemetry;
        private int sourceIndex;
        private int repeatCount = 1;
        private RepeatMode repeatMode;
        private int repeatSourcePosition;


        protected void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A repeated led reads its source index and repeat mode from the first led of its run; a
        /// led not in a run uses itself.
        /// </summary>
        [JsonIgnore]
        public PhysicalMapping EffectiveMapping => SourceRepeatMapping ?? this;

        public bool IsRepeatMapping => SourceRepeatMapping != null;

        [JsonIgnore]
        public PhysicalMapping SourceRepeatMapping
        {
            get => _sourceRepeatMapping;
            set
            {
                if (Equals(_sourceRepeatMapping, value))
                {
                    return;
                }

                // The old and new source are both passed on so the change handler can move the
                // PropertyChanged subscription from one to the other.
                var previous = SourceRepeatMapping;
                _sourceRepeatMapping = value;
                Notify(nameof(EffectiveMapping));
                Notify(nameof(EffectiveSourceIndex));
                Notify(nameof(IsRepeatMapping));
                var newValue = SourceRepeatMapping;
                OnSourceRepeatMappingChanged(previous, newValue);
                Notify(nameof(SourceRepeatMapping));
            }
        }

        /// <summary>
        /// Cascaded value to dependent property
        /// </summary>
        private void OnSourceRepeatMappingChanged(PhysicalMapping oldMapping, PhysicalMapping newMapping)
        {
            if (oldMapping != null)
            {
                oldMapping.PropertyChanged -= OldMapping_PropertyChanged;
            }
            if (newMapping != null)
            {
                // Unsubscribing before subscribing keeps the handler from being attached twice
                // when the same source is set again.
                newMapping.PropertyChanged -= OldMapping_PropertyChanged;
                newMapping.PropertyChanged += OldMapping_PropertyChanged;
            }
            RaisePropertyChanged(this, nameof(EffectiveSourceIndex));
        }

        /// <summary>
        /// Forwards source index and repeat mode changes on the run's source, since both feed this
        /// led's effective index.
        /// </summary>
        private void OldMapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SourceIndex) || e.PropertyName == nameof(RepeatMode))
            {
                RaisePropertyChanged(this, nameof(EffectiveSourceIndex));
            }
        }

        public SourceRole SourceRole
        {
            get => sourceRole;
            set
            {
                if (sourceRole == value)
                {
                    return;
                }

                sourceRole = value;
                Notify(nameof(HasSource));
                Notify(nameof(SourceRole));
            }
        }

        /// <summary>
        /// Index of the associated role
        /// </summary>
        public int SourceIndex
        {
            get => sourceIndex;
            set
            {
                if (sourceIndex == value)
                {
                    return;
                }

                sourceIndex = value;
                Notify(nameof(EffectiveSourceIndex));
                Notify(nameof(SourceIndex));
            }
        }

        /// <summary>
        /// The offset is the led's position in its run, applied by the source's mode; for example
        /// source index 5, position 2 gives 7 when incrementing and 3 when decrementing.
        /// </summary>
        private int GetRepeatOffset()
        {
            switch (EffectiveMapping.RepeatMode)
            {
                case Simple:
                    return 0;
                case IncrementSource:
                    return RepeatSourcePosition;
                case DecrementSource:
                    return -RepeatSourcePosition;
                default:
                    return 0;
            }
        }

        [JsonIgnore]
        public int EffectiveSourceIndex
        {
            get
            {
                return EffectiveMapping.SourceIndex + GetRepeatOffset();
            }
            // Writes the led's own SourceIndex, which a repeated led does not read, because the
            // getter uses the source's index.
            set
            {
                if (EffectiveSourceIndex == value)
                {
                    return;
                }

                SourceIndex = value;
                Notify(nameof(EffectiveSourceIndex));
            }
        }

        /// <summary>
        ///  Do not touch
        /// </summary>
        public int PhysicalIndex
        {
            get => _physicalIndex; set
            {
                if (_physicalIndex == value)
                {
                    return;
                }

                _physicalIndex = value;
                Notify(nameof(PhysicalIndex));
            }
        }

        [JsonIgnore]
        public bool HasSource => SourceRole != SourceRole.Ignore;

        public int RepeatCount
        {
            get => repeatCount; set
            {
                if (repeatCount == value)
                {
                    return;
                }

                // RepeatCountChanged is raised before RepeatCount's own notification so
                // PhysicalMappings rebuilds the runs first.
                repeatCount = value;
                Notify(nameof(HasRepeat));
                OnRepeatCountChanged();
                Notify(nameof(RepeatCount));
                
            }
        }

        [JsonIgnore]
        public bool HasRepeat => RepeatCount > 1;

        public RepeatMode RepeatMode
        {
            get => repeatMode;
            set
            {
                if (repeatMode == value)
                {
                    return;
                }

                repeatMode = value;
                Notify(nameof(EffectiveSourceIndex));
                Notify(nameof(RepeatMode));
            }
        }

        public int RepeatSourcePosition
        {
            get => repeatSourcePosition;
            set
            {
                if (repeatSourcePosition == value)
                {
                    return;
                }

                repeatSourcePosition = value;
                Notify(nameof(EffectiveSourceIndex));
                Notify(nameof(RepeatSourcePosition));
            }
        }

        public void OnRepeatCountChanged()
        {
            RepeatCountChanged?.Invoke(this, EventArgs.Empty);
        }


        public event EventHandler RepeatCountChanged;
        public event PropertyChangedEventHandler PropertyChanged;
    }

#if SECOND_COPY // second copy of PhysicalMappings, built from LEDS/PhysicalMappings.cs
    /// <summary>
    /// Ordered list of physical leds; the position of each in Items is its physical index, and
    /// repeat runs are rebuilt after every change.
    /// </summary>
    public class PhysicalMappings : DescriptorItem
    {
        private bool deserializing = false;


        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            deserializing = true;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            deserializing = false;
            UpdateCollection();
        }

        public ObservableCollection<PhysicalMapping> Items { get; } = new();

        public PhysicalMappings(DescriptorContent descriptor) : base(descriptor)
        {
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Initialise du bazar ou c'est parce que c'est de l'UI.Binding
        /// </summary>
        private void Items_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateCollection();
        }

        private void UpdateCollection()
        {
            if (deserializing)
            {
                return;
            }

            var index = 0;
            foreach (var item in Items)
            {
                item.PhysicalIndex = index++;
                // Detaching before attaching ensures each led has exactly one repeat handler,
                // however often the collection is renumbered.
                item.RepeatCountChanged -= Button_RepeatCountChanged;
                item.RepeatCountChanged += Button_RepeatCountChanged;
            }
            UpdateRepetitions();
        }

        /// <summary>
        /// Maintain connection between leds through repeat count
        /// </summary>
        private void Button_RepeatCountChanged(object sender, EventArgs e)
        {
            UpdateRepetitions();
        }

        /// <summary>
        /// A led with RepeatCount n claims the following n-1 leds as its run, cut off at the end of
        /// the list; for example count 3 at index 2 links indexes 3 and 4 at positions 1 and 2, and
        /// the scan resumes at 5.
        /// </summary>
        private void UpdateRepetitions()
        {
            for (var physicalIndex = 0; physicalIndex < Items.Count; physicalIndex++)
            {
                var sourceItemIndex = physicalIndex;
                var sourceItem = Items[physicalIndex];

                // Every led is reset first, so leds that left a run lose their old link.
                sourceItem.SourceRepeatMapping = null;
                sourceItem.RepeatSourcePosition = 0;

                if (sourceItem.RepeatCount > 1)
                {
                    for (var targetItemIndex = sourceItemIndex + 1; targetItemIndex < Items.Count && targetItemIndex < sourceItemIndex + sourceItem.RepeatCount; targetItemIndex++)
                    {
                        var sourcePosition = targetItemIndex - sourceItemIndex;
                        Items[targetItemIndex].RepeatSourcePosition = sourcePosition;
                        Items[targetItemIndex].SourceRepeatMapping = sourceItem;
                        // Skips the claimed leds so they cannot start runs of their own, and their
                        // own repeat count is ignored while inside a run.
                        physicalIndex++;
                    }
                }
            }
        }

        [JsonIgnore]
        public int PhysicalLedCount
        {
            get => Items.Count;
            set
            {
                if (PhysicalLedCount == value)
                {
                    return;
                }

                // Shrinking drops leds from the end and growing adds unmapped ones; either change
                // renumbers the list and rebuilds the runs.
                Items.SetSize(value, i => new PhysicalMapping());
                Notify(nameof(PhysicalLedCount));
            }
        }
    }
#endif
}
