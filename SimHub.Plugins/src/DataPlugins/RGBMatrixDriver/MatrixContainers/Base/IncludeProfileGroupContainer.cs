/*
 * Lets one matrix profile draw the effects of another profile from the same settings. The chosen
 * profile is stored as SelectedProfileId and looked up again on each read. On each frame,
 * SetResultBase layers that profile's group result over this effect's result, and carries a list
 * of the profiles already being drawn. That list stops includes that loop back on themselves.
 * GetDependencies reports the included profile and everything it depends on in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    /// <summary>Draws the effects of another profile of the same settings.</summary>
    [ContainerMetadata(80, "Include profile", "Include another profile", "Special", false, DeviceKind.Any)]
    public sealed class IncludeProfileGroupContainer : MatrixContainerBase, IContainerChilds
    {
        /// <summary>
        /// This stored id is what gets saved, and SelectedProfile resolves it against the parent
        /// profile's settings each time it is read.
        /// </summary>
        public Guid SelectedProfileId;

        public void Expand()
        {
            EditorExpanded = true;
            SelectedProfile?.LedContainers.ToList().ForEach(i => i.EditorExpanded = true);
        }

        public void Collapse()
        {
            // Only the included profile's effects are collapsed, and this effect's own
            // EditorExpanded is left as it is, unlike in Expand.
            SelectedProfile?.LedContainers.ToList().ForEach(i => i.EditorExpanded = false);
        }

        [JsonIgnore]
        public RGBMatrixProfile SelectedProfile
        {
            // Null when there is no parent profile or settings, or when no profile has the stored
            // id.
            get => ParentProfile?.Settings?.Profiles.FirstOrDefault(i => i.ProfileId == SelectedProfileId);
            set
            {
                // The owning profile is never included in itself.
                if (value != null && value != ParentProfile) SelectedProfileId = value.ProfileId;
                OnPropertyChanged(nameof(SelectedProfile));
            }
        }

        public override List<RGBMatrixProfile> GetDependencies()
        {
            var profile = SelectedProfile;
            var list = new List<RGBMatrixProfile>();
            if (profile != null)
            {
                list.Add(profile);
                list.AddRange(profile.GetDependencies());
            }

            return list.Distinct().ToList();
        }

        public override MultiMatrixResult SetResultBase(LedsGameData data, MultiMatrixResult result, List<RGBMatrixProfile> includedFrom)
        {
            var profile = ParentProfile;
            // A profile already on the include chain is skipped, so mutual includes do not recurse forever.
            if (includedFrom.Contains(profile)) return result;
            // The chain is copied before it grows, so sibling effects that share the caller's list
            // do not see this branch's entry.
            includedFrom = includedFrom.ToList();
            includedFrom.Add(profile);

            var selected = SelectedProfile;
            if (selected != null)
                result.Merge(0, selected.GetGroupResult(data, true, includedFrom));
            return result;
        }

        public override void LoadDefaultSettings(DeviceKind deviceKind)
        {
        }

        protected override void SetDeviceKindInternal(DeviceKind deviceKind)
        {
        }

        protected override UserControl GetEditControl() => null;

        public override UserControl MainLedsEditor => new UI.LedIncludeProfileEditor { DataContext = this };

        protected override bool IsActive(LedsGameData data) => true;
    }
}
