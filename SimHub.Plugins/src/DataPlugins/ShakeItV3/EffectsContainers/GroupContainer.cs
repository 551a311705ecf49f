/*
 * Implements a container that holds an ordered, nested list of other containers and serves as a
 * drag-and-drop source and target for them. Processing, preview updates and capability changes are
 * passed down to each child, with the group's own enabled state folded into the parent flag, so
 * disabling a group disables its whole subtree. Any change to the child list refreshes
 * ContainsEffects, wires each child to the profile, parent and capabilities, and asks the parent
 * profile to rebuild its output channels. The group produces no signal itself: its one effect
 * always returns 0 and it has no filter.
 */
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    [ShakeItContainerMetadata(80,
        "Effect group",
        "Group effects",
        "Special",
        OutputMode.Any,
        true)]
    public class GroupContainer : EffectsContainerBase, IContainerGroup, IDropTarget, IDragSource
    {
        /// <summary>
        /// Stock handlers from the drag-drop library; most interface members below forward to them.
        /// </summary>
        private DefaultDropHandler dropHandler = new DefaultDropHandler();
        private DefaultDragHandler dragHandler = new DefaultDragHandler();

        [JsonConverter(typeof(Utilities.EffectsContainersListJsonConverter))]
        public ObservableCollection<EffectsContainerBase> EffectsContainers { get; } = new ObservableCollection<EffectsContainerBase>();

        /// <summary>
        /// Placeholder that gives the group one available effect; see DummyEffect.
        /// </summary>
        EffectBase Effect { get; } = new DummyEffect();

        public GroupContainer()
        {
            Gain = 100;
            EffectsContainers.CollectionChanged += EffectsContainers_CollectionChanged;
            // Profile changes repeat the child wiring done for list changes.
            ProfileChanged += GroupContainer_ProfileChanged;
        }

        protected override EventMessage Message
        {
            get
            {
                // Event messages for a group are named and titled by its Description instead of
                // the base values.
                var m = base.Message;
                m.Name = Description;
                m.MessageTitle = Description;
                return m;
            }
        }

        private bool containsEffects;
        [JsonIgnore]
        public bool ContainsEffects
        {
            get => containsEffects;
            private set
            {
                if (containsEffects == value)
                    return;
                containsEffects = value;
                OnPropertyChanged(nameof(ContainsEffects));
            }
        }

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                yield return Effect;
            }
        }

        /// <summary>
        /// A group has no filter; each child keeps its own.
        /// </summary>
        public override FilterBase Filter => null;

        public override bool UseDescriptionAsTitle => true;

        [JsonIgnore]
        public override bool IsGroup => true;

        public override bool IsAllowedOutOfGame => true;


        [JsonIgnore]
        public override Control MainEffectEditor => new EffectGroupEditor();

        /// <summary>
        /// Virtual so that conditional groups can scale the gain to zero while their condition is
        /// false.
        /// </summary>
        public virtual double GetGain() => Gain;

        void IDropTarget.DragEnter(IDropInfo dropInfo) => dropHandler.DragEnter(dropInfo);
        void IDropTarget.DragLeave(IDropInfo dropInfo) => dropHandler.DragLeave(dropInfo);

        void IDragSource.DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
            dragHandler.DragDropOperationFinished(operationResult, dragInfo);
        }

        public bool CanStartDrag(IDragInfo dragInfo) => dragHandler.CanStartDrag(dragInfo);

        public void Dropped(IDropInfo dropInfo) => dragHandler.Dropped(dropInfo);

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // The dragged data may be a single group or a list of containers; groups from both,
            // plus the drag source item, are gathered before the cycle check.
            var sourceItem = dropInfo.Data;
            var targetItem = dropInfo.TargetItem;

            // Walks up the parent chain (ending with a null entry) and refuses the drop when the
            // dragged groups are this group or one of its ancestors, which would create a cycle.
            var draggedGroups = (sourceItem as System.Collections.IEnumerable)?.OfType<GroupContainer>().ToList()
                ?? new List<GroupContainer>();
            if (sourceItem is GroupContainer dataGroup)
                draggedGroups.Add(dataGroup);
            if (dropInfo.DragInfo.SourceItem is GroupContainer sourceIContainerGroup)
                draggedGroups.Add(sourceIContainerGroup);
            if (draggedGroups.Count > 0)
            {
                var path = new List<GroupContainer>();
                path.Add(this);
                // The walk stops at the first parent that is not a GroupContainer, because the
                // cast then yields null.
                while (path.Last() != null)
                    path.Add((path.Last().Parent as GroupContainer));

                // If we try to drag ourself into ourself, just ignore the request
                if (draggedGroups.Any(path.Contains))
                    return;
            }

            dropHandler.DragOver(dropInfo);
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            var targetCollection = TypeUtilities.TryGetList(dropInfo.TargetCollection);
            dropHandler.Drop(dropInfo);
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            // Collects children that are selected or among the drag items, in list order. One
            // match is passed as the list itself; several become a dynamically typed list. With no
            // match Data is left as it was, and Effects follows whatever it already holds.
            var dragItems = dragInfo.SourceItems.Cast<object>().ToList();
            var effectToDrag = EffectsContainers.Where(i => i.IsSelected || dragItems.Contains(i)).ToList();

            var count = effectToDrag.Count();
            if (count == 1)
            {
                dragInfo.Data = effectToDrag;
            }
            else if (count > 1)
            {
                dragInfo.Data = effectToDrag.CreateDynamicallyTypedList();
            }

            dragInfo.Effects = dragInfo.Data != null
                ? DragDropEffects.Copy | DragDropEffects.Move
                : DragDropEffects.None;
        }

        public void DragCancelled() => dragHandler.DragCancelled();

        public bool TryCatchOccurredException(Exception exception) =>
            dragHandler.TryCatchOccurredException(exception);

        public override void ProcessEffects(GameData data, CalibratedFeedbackData calibratedFeedback,
            bool parentEnabled)
        {
            // The child count is read once before the loop. Each child gets parentEnabled combined
            // with this group's IsEnabled, so one disabled ancestor switches off every descendant.
            for (int i = 0, c = EffectsContainers.Count; i < c; i++)
            {
                var effectsContainer = EffectsContainers[i];

                effectsContainer.ProcessEffects(
                    data,
                    calibratedFeedback,
                    parentEnabled && IsEnabled);
            }
        }

        public override void SetDefaults(OutputMode mode)
        {
            // Only the children receive defaults; the base implementation is not called for the
            // group itself.
            foreach (EffectsContainerBase effectsContainerBase in EffectsContainers)
            {
                effectsContainerBase.SetDefaults(mode);
            }
        }

        public override void SetFeedbackCapabilities(FeedbackCapabilities feedbackCapabilities, string currentGame)
        {
            // Base first, then each child, so the group and its subtree get the same capabilities.
            base.SetFeedbackCapabilities(feedbackCapabilities, currentGame);
            for (int i = 0, c = EffectsContainers.Count; i < c; i++)
            {
                EffectsContainers[i].SetFeedbackCapabilities(feedbackCapabilities, currentGame);
            }
        }

        internal override void UpdateEffectsPreview(bool parentEnabled)
        {
            for (int i = 0, c = EffectsContainers.Count; i < c; i++)
            {
                var effectsContainer = EffectsContainers[i];
                // Same enabled propagation as ProcessEffects.
                effectsContainer.UpdateEffectsPreview(parentEnabled && IsEnabled);
            }
        }

        protected override UserControl GetEditControl() => null;

        private void EffectsContainers_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs on every add, remove, move, replace or reset of the child list.
            ContainsEffects = EffectsContainers.Count > 0;
            this.SetChildsInfos();
            ParentProfile?.RefreshOutputChannels();
        }

        private void GroupContainer_ProfileChanged(object sender, EventArgs e)
        {
            this.SetChildsInfos();
            ParentProfile?.RefreshOutputChannels();
        }

        /// <summary>
        /// Effect that is supported on every game and contributes 0, so a group adds no signal of
        /// its own.
        /// </summary>
        private class DummyEffect : EffectBase
        {
            public DummyEffect() : base("", GameReaderCommon.Enums.FFBPlacement.FrontLeftLaterale)
            {
            }

            public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback,
                EffectsContainerBase effectsContainer)
            {
                return 0;
            }

            public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps) => true;
        }
    }
}
