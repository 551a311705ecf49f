/*
 * Maps one controller's axes, axis combinations, buttons and POV directions, with buttons and POV
 * directions coming from the base class. Every button and POV direction is kept subscribed to
 * OnLatchingGroupActivated. When one input activates a positive latching group, every other input
 * in both lists with the same group is unlatched. Serialization hooks migrate the old per-POV data
 * into POVDirections once and drop buttons that have no role assigned.
 */
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Data;
using TaltaZa.Extensions;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public class ControllerMapping : ControllerMappingBase
    {
        private CollectionViewSource _MappedAxis;
        /// <summary>
        /// Filtered view over Axis, built by the GetMappedCollectionViewSource extension in the
        /// constructor.
        /// </summary>
        [JsonIgnore] public ICollectionView MappedAxis => _MappedAxis.View;

        public override void UpdateUI()
        {
            base.UpdateUI();

            foreach (var i in AxisCombinations)
            {
                i.RefreshUI();
            }

            foreach (var i in Axis)
            {
                i.RefreshUI();
            }
        }

        /// <summary>
        /// Stored under the JSON name "Axis3" rather than the property name.
        /// </summary>
        [JsonProperty("Axis3")] public ObservableCollection<AxisMap> Axis { get; } = new ObservableCollection<AxisMap>();

        public ObservableCollection<InputAxisCombinationsMap> AxisCombinations { get; } = new ObservableCollection<InputAxisCombinationsMap>();

        /// <summary>
        /// Only read from older saved data. ShouldSerializePOVs returns false, so it is never
        /// written back.
        /// </summary>
        [Obsolete] public ObservableCollection<POVMap> POVs { get; } = new ObservableCollection<POVMap>();

        public ControllerMapping()
        {
            Buttons.CollectionChanged += Buttons_CollectionChanged;
            POVDirections.CollectionChanged += POVS_CollectionChanged;

            // Must run after Axis is initialised, since the view source is built over that
            // collection.
            _MappedAxis = this.GetMappedCollectionViewSource<AxisMap>(Axis);
        }

        public bool ShouldSerializeAxisCombinations() => AxisCombinations.Count > 0;

        private void POVS_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removing before adding keeps each item subscribed exactly once, even though every
            // item is re-walked on each collection change.
            foreach (var i in POVDirections)
            {
                i.OnLatchingGroupActivated -= OnLatchingGroupActivated;
                i.OnLatchingGroupActivated += OnLatchingGroupActivated;
            }
        }

        private void OnLatchingGroupActivated(object sender, EventArgs e)
        {
            // A sender that is not a ButtonInputMap gives -1, and only group numbers above 0
            // unlatch anything.
            var latchingGroup = (sender as ButtonInputMap)?.GetMomentaryToLatchingGroup() ?? -1;
            if (latchingGroup > 0)
            {
                UnlatchGroup(sender, POVDirections, latchingGroup);
                UnlatchGroup(sender, Buttons, latchingGroup);
            }
        }

        private void UnlatchGroup(object sender, IEnumerable<ButtonInputMap> buttons, int latchingGroup)
        {
            // Skips the sender itself. Example: buttons A and B and a POV direction C all sit in
            // group 2. Activating A unlatches B and C, and A stays latched.
            foreach (var i in buttons)
            {
                if (i != sender && i.GetMomentaryToLatchingGroup() == latchingGroup)
                    i.Unlatch();
            }
        }

        private void Buttons_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var i in Buttons)
            {
                i.OnLatchingGroupActivated -= OnLatchingGroupActivated;
                i.OnLatchingGroupActivated += OnLatchingGroupActivated;
            }
        }

        public bool ShouldSerializePOVs() => false;

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Migration runs only while Migrated is false. Each POV direction with a role becomes
            // a POVDirectionMap carrying its parent's PovId. Setting Migrated afterwards stops a
            // second load from adding duplicates.
            if (!Migrated)
            {
                //POV migration
                foreach (var i in POVs)
                {
                    foreach (var j in i.AllDirections)
                    {
                        if (j.HasRoleAssigned)
                        {
                            POVDirections.Add(new POVDirectionMap()
                            {
                                TargetRole = j.TargetRole,
                                POVDirection = j.POVDirection,
                                PovId = i.PovId
                            });
                        }
                    }
                }
            }

            // Buttons without a role are discarded on every load, migrated or not.
            Buttons.RemoveAll(i => !i.HasRoleAssigned);

            Migrated = true;
        }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // The same cleanup runs before saving, so role-less buttons are never written and
            // Migrated is stored as true.
            Buttons.RemoveAll(i => !i.HasRoleAssigned);
            Migrated = true;
        }
    }
}
