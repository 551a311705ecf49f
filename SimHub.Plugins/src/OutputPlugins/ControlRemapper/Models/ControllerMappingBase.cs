/*
 * Holds one controller's input mappings as observable collections and exposes filtered views of
 * them for binding. Each view comes from GetMappedCollectionViewSource, which shows only items
 * that have a role assigned. The base class covers buttons, POV directions and axis-to-button
 * maps. TargetControllerMapping adds axes, virtual buttons and emulated keys, and fills the two
 * protected view fields that the base leaves null. UpdateUI walks every collection so that each
 * item refreshes its displayed value.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public class ControllerMappingBase
    {

        CollectionViewSource _MappedButtons;
        CollectionViewSource _MappedPOVs;
        CollectionViewSource _MappedAxisToButtons;
        protected CollectionViewSource _MappedVirtualButtons;
        protected CollectionViewSource _MappedKeys;

        public ControllerMappingBase()
        {
            // Property initializers run before this constructor body, so the collections already
            // exist when their views are built.
            _MappedButtons = GetMappedCollectionViewSource(Buttons);
            _MappedPOVs = GetMappedCollectionViewSource(POVDirections);
            _MappedAxisToButtons = GetMappedCollectionViewSource(AxisToButtons);
        }

        public ObservableCollection<POVDirectionMap> POVDirections { get; } = new ObservableCollection<POVDirectionMap>();

        public ObservableCollection<ButtonMap> Buttons { get; } = new ObservableCollection<ButtonMap>();

        public ObservableCollection<AxisToButtonInputMap> AxisToButtons { get; } = new ObservableCollection<AxisToButtonInputMap>();

        /// <summary>
        /// JsonProperty makes Json.NET read and write this protected property, which it would
        /// otherwise skip.
        /// </summary>
        [JsonProperty]
        protected bool Migrated { get; set; }

        public virtual void UpdateUI()
        {
            foreach (var button in Buttons)
                button.RefreshUI();
            foreach (var button in AxisToButtons)
                button.RefreshUI();
            foreach (var button in POVDirections)
                button.RefreshUI();
        }

        /// <summary>
        /// Empty collections are left out of the saved JSON through the ShouldSerialize convention.
        /// </summary>
        public bool ShouldSerializePOVDirections() => POVDirections.Count > 0;

        [JsonIgnore]
        public System.ComponentModel.ICollectionView MappedPovs => _MappedPOVs.View;

        public bool ShouldSerializeButtons() => Buttons.Count > 0;
        public bool ShouldSerializeAxisToButtons() => AxisToButtons.Count > 0;

        /// <summary>
        /// Buttons are paged in blocks of 128 (indices 0-127, 128-255, 256-383). With 300 buttons
        /// the third page holds 44, and any button from index 384 on is in no page.
        /// </summary>
        [JsonIgnore]
        public System.Collections.Generic.IEnumerable<ButtonMap> ButtonsC1 => Buttons.Take(128);
        [JsonIgnore]
        public System.Collections.Generic.IEnumerable<ButtonMap> ButtonsC2 => Buttons.Skip(128).Take(128);
        [JsonIgnore]
        public System.Collections.Generic.IEnumerable<ButtonMap> ButtonsC3 => Buttons.Skip(256).Take(128);

        [JsonIgnore]
        public System.ComponentModel.ICollectionView MappedButtons => _MappedButtons.View;

        [JsonIgnore]
        public System.ComponentModel.ICollectionView MappedAxisToButtons => _MappedAxisToButtons.View;

        protected CollectionViewSource GetMappedCollectionViewSource<T>(ObservableCollection<T> source) where T : IRoleAssignable
        {
            // Live filtering watches HasRoleAssigned, so an item appears in or leaves the view
            // when that property reports a change, without the view being rebuilt.
            return new CollectionViewSource
            {
                Source = source,
                IsLiveFilteringRequested = true,
                LiveFilteringProperties = { nameof(IRoleAssignable.HasRoleAssigned) },
                View =
                {
                    Filter = o => (o as IRoleAssignable).HasRoleAssigned
                }
            };
        }

        /// <summary>
        /// These two views are null on plain base instances, because only TargetControllerMapping
        /// assigns their sources.
        /// </summary>
        [JsonIgnore]
        public System.ComponentModel.ICollectionView MappedKeys => _MappedKeys?.View;

        [JsonIgnore]
        public System.ComponentModel.ICollectionView MappedVirtualButtons => _MappedVirtualButtons?.View;
    }


    [AddINotifyPropertyChangedInterface]
    public class TargetControllerMapping : ControllerMappingBase
    {
        CollectionViewSource _MappedAxis;

        public TargetControllerMapping()
        {
            // The base constructor has already built the button, POV and axis-to-button views
            // before these three are created.
            _MappedKeys = GetMappedCollectionViewSource(Keys);
            _MappedVirtualButtons = GetMappedCollectionViewSource(VirtualButtons);
            _MappedAxis = GetMappedCollectionViewSource(Axis);
        }

        [JsonIgnore]
        public System.ComponentModel.ICollectionView MappedAxis => _MappedAxis.View;

        public bool ShouldSerializeAxis3() => Axis.Count > 0;

        [JsonProperty("Axis3")]
        public ObservableCollection<AxisOutputMap> Axis { get; } = new ObservableCollection<AxisOutputMap>();

        public ObservableCollection<VirtualButtonMap> VirtualButtons { get; } = new ObservableCollection<VirtualButtonMap>();

        public ObservableCollection<KeyboardEmulationMap> Keys { get; } = new ObservableCollection<KeyboardEmulationMap>();

        public override void UpdateUI()
        {
            base.UpdateUI();
            foreach (var button in VirtualButtons)
                button.RefreshUI();
            foreach (var button in Keys)
                button.RefreshUI();
            foreach (var button in Axis)
                button.RefreshUI();
        }

        public void Update(int buttonCount, int povCount)
        {
            Buttons.SetSize(buttonCount);
            // After SetSize, every button is renumbered to its position, so ButtonId matches the
            // index and InputName shows index plus one.
            for (var index = 0; index < Buttons.Count; index++)
                Buttons[index].ButtonId = index;
        }
    }
}
