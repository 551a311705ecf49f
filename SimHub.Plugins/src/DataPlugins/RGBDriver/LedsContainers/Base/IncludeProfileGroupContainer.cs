/*
 * Lets one profile include another profile's LED effects. Only the chosen profile's id is stored;
 * each read of SelectedProfile looks it up in the parent profile's settings list. When the parent
 * changes, the container subscribes to changes in that list so the bound AvailableProfiles list is
 * refreshed. During rendering, SetResultBase merges the chosen profile's group result into the
 * current result. It passes along the profiles already on the include path so that include cycles
 * stop.
 */
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriver.UI;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base
{
    [ContainerMetadata(80, "Include profile", "Include another profile", "Special", false, true)]
    public sealed class IncludeProfileGroupContainer
        : LedsContainerBase, IContainerChilds
    {
        /// <summary>
        /// Only this id is serialized, because SelectedProfile is JSON-ignored; if no profile in
        /// the list has this id, SelectedProfile yields null.
        /// </summary>
        public Guid SelectedProfileId;

        public void Expand()
        {
            EditorExpanded = true;
            Profile profile = SelectedProfile;
            if (profile == null) return;

            profile.LedContainers.ToList().ForEach(i => i.EditorExpanded = true);
        }
        public void Collapse()
        {
            Profile profile = SelectedProfile;
            if (profile == null) return;

            profile.LedContainers.ToList().ForEach(i => i.EditorExpanded = false);
        }

        public IncludeProfileGroupContainer()
        {
            ParentChanged += IncludeProfileGroupContainer_ParentChanged;
        }

        private void IncludeProfileGroupContainer_ParentChanged(object sender, EventArgs e)
        {
            SubscribeForProfilesListChange();
        }

        public override void UpdatePreview()
        {
            SelectedProfile?.UpdatePreview();
            base.UpdatePreview();
        }

        private void ParentProfile_SettingsChanged(object sender, EventArgs e)
        {
            SubscribeForProfilesListChange();
        }

        /// <summary>
        /// Does nothing if the parent profile, its settings or the profiles list is not available
        /// yet; it is tried again whenever the parent changes.
        /// </summary>
        private void SubscribeForProfilesListChange()
        {
            if (ParentProfile?.Settings?.Profiles != null)
            {
                ParentProfile.Settings.Profiles.CollectionChanged += Profiles_CollectionChanged;
            }
        }

        private void Profiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The setter's equality check fails against a fresh query, so assigning null always
            // raises the change notification and bindings re-read the filtered list.
            AvailableProfiles = null;
        }

        /// <summary>
        /// Lists the selected profile plus whatever that profile's own GetDependencies reports,
        /// with duplicates removed; the list is empty when nothing is selected.
        /// </summary>
        public override List<Profile> GetDependencies()
        {
            var profile = SelectedProfile;
            var list = new List<Profile>();

            if (profile != null)
            {
                list.Add(profile);
                list.AddRange(profile.GetDependencies());
            }

            return list.Distinct().ToList();
        }

        #region Props
        [JsonIgnore]
        public IEnumerable<Profile> AvailableProfiles
        {
            // Hides the parent itself and any profile that already depends on the parent, since
            // choosing either would make a loop. For example, if B includes A, then A's list omits
            // B.
            get =>  ParentProfile.Settings.Profiles.Where(i => i != ParentProfile && !i.GetDependencies().Contains(ParentProfile)); 
            set
            {
                if (Equals(AvailableProfiles, value)) return;
                NPC(nameof(AvailableProfiles));
            }
        }

        public override Control MainLedsEditor => new LedIncludeProfileEditor();

        [JsonIgnore]
        public Profile SelectedProfile {
            get => ParentProfile.Settings.Profiles.FirstOrDefault(i => i.ProfileId == SelectedProfileId);
            set
            {
                // Picking the parent leaves the stored id unchanged but still notifies.
                if(value != ParentProfile) SelectedProfileId = value.ProfileId;
                NPC(nameof(SelectedProfile));
            }
        }

        #endregion

        public override void LoadDefaultSettings()
        {
        
        }

        public override LedResult SetResultBase(
            LedsGameData data, LedResult result, List<Profile> includedFrom)
        {
            var profile = ParentProfile;

            // If this profile is already on the include path (for example, A includes B includes
            // A), the result is returned unchanged to end the cycle.
            if(includedFrom.Contains(profile)) return result;
            // Copies the list before adding so the caller's list and sibling branches are not
            // changed.
            includedFrom = includedFrom.ToList();
            includedFrom.Add(profile);

            if(SelectedProfile != null) 
                result.Merge(SelectedProfile.GetGroupResult(data, true, includedFrom));
            return result;
        }

        protected override UserControl GetEditControl() => null;

        protected override bool IsActive(LedsGameData data) => true;
    }
}
