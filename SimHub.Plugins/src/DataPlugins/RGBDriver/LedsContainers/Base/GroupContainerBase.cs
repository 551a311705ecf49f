using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base
{
    /// <summary>The effects that hold others (IContainerGroup), and the profile itself.</summary>
    public interface IContainerGroup
    {
        ObservableCollection<LedsContainerBase> LedContainers { get; }
        IReadOnlyDictionary<int, LedsContainerBase> LedContainersReadonly { get; }
        TaltaZa.HSLPreference HSLPreference { get; }
        int StartPosition { get; }
        bool StackLeftToRight { get; }
        bool RequireBackgroundClear();
    }

    /// <summary>An effect that shows the content of something else (an included profile).</summary>
    public interface IContainerChilds
    {
        void Expand();
        void Collapse();
    }

    /// <summary>A group that enables its content on a condition.</summary>
    public interface IConditionalGroup
    {
    }

    /// <summary>A group that transforms its content (scroll, breath, pattern).</summary>
    public interface IEffectGroup
    {
    }

    /// <summary>
    /// Effect that combines its children's LEDs (merged, or stacked left to right) and passes the
    /// combined result to SetResultBase.
    /// </summary>
    public abstract class GroupContainerBase : LedsContainerBase, IContainerGroup, IDropTarget
    {
        private bool stackLeftToRight;

        protected GroupContainerBase()
        {
            // Any change to the list sets parent and profile again on every child, not only on the
            // added ones, so a moved child always points back at this group.
            LedContainers.CollectionChanged += (s, e) =>
            {
                foreach (var child in LedContainers)
                {
                    child.ParentProfile = ParentProfile;
                    child.Parent = this;
                }
            };
            // When this group moves to another profile, its children follow it; their Parent stays
            // this group.
            ParentChanged += (s, e) =>
            {
                foreach (var child in LedContainers)
                {
                    child.ParentProfile = ParentProfile;
                }
            };
        }

        /// <summary>
        /// Auto type names let each child load back as its concrete effect type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ItemTypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto)]
        public ObservableCollection<LedsContainerBase> LedContainers { get; } = new ObservableCollection<LedsContainerBase>();

        /// <summary>
        /// Built again on every read, with 0-based index to child; later changes to the list do not
        /// alter a dictionary already returned.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IReadOnlyDictionary<int, LedsContainerBase> LedContainersReadonly => LedContainers.Select((c, i) => new { c, i }).ToDictionary(x => x.i, x => x.c);

        public bool StackLeftToRight
        {
            get => stackLeftToRight;
            set { if (stackLeftToRight == value) return; stackLeftToRight = value; OnProfileUpdated(nameof(StackLeftToRight)); }
        }

        public virtual void ResetGroup()
        {
            LoadDefaultSettings();
        }

        public override LedResult GetResult(LedsGameData data, bool isEnabled, List<Profile> includedFrom)
        {
            // Active only when both the caller and this group are enabled, and the group is forced
            // or its own condition holds.
            var active = isEnabled && IsEnabled && (ForceActive || IsActive(data));
            // Children are evaluated even when this group is inactive; the active flag is passed
            // down to them.
            var childs = this.GetGroupResult(data, active, includedFrom);
            // The base call runs only for its side effects, and its result is dropped.
            base.GetResult(data, isEnabled, includedFrom);
            // When inactive, the children's combined result passes through without this group's
            // own effect.
            return active ? SetResultBase(data, childs, includedFrom) : childs;
        }

        /// <summary>
        /// Distinct keeps a profile that several children include to a single entry.
        /// </summary>
        public override List<Profile> GetDependencies() => LedContainers.SelectMany(i => i.GetDependencies()).Distinct().ToList();

        public override void UpdatePreview()
        {
            foreach (var child in LedContainers)
            {
                child.UpdatePreview();
            }
        }

        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = dropInfo.Data is LedsContainerBase ? DragDropEffects.Move : DragDropEffects.None;
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        public void Drop(IDropInfo dropInfo)
        {
            // Data that is not an effect, and a group dropped onto itself, are ignored.
            if (!(dropInfo.Data is LedsContainerBase item) || item == this) return;
            LedContainers.Remove(item);
            // The clamp keeps the index inside the list after the removal; for example, an index
            // of 5 in a list now holding 4 appends the item.
            LedContainers.Insert(System.Math.Min(dropInfo.InsertIndex, LedContainers.Count), item);
        }
    }
}
