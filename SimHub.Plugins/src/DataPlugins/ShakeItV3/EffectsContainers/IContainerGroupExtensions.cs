/*
 * Adds list operations and tree walks for any container group. Clone, copy and reset act in place
 * on one child. SetChildsInfos wires every direct child to the group's profile, to the group as
 * parent and to the current game's capabilities. GetAllContainers and CollectEffectiveEffects walk
 * nested groups depth-first; the latter keeps only containers that are enabled and unmuted along
 * their whole ancestor chain.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using GameReaderCommon.Feedback;
using System.Windows;
using TaltaZa;
using TaltaZa.Extensions;
using System;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    public static class IContainerGroupExtensions
    {
        public static void CloneEffect(this IContainerGroup group, EffectsContainerBase effectsContainerBase)
        {
            // If the container is not in the group, IndexOf returns -1 and the clone goes in at
            // position 0; otherwise it lands right after the original.
            var index = group.EffectsContainers.IndexOf(effectsContainerBase);
            var cloned = effectsContainerBase.Clone();
            group.EffectsContainers.Insert(index + 1, cloned);
        }

        public static void CopyEffect(this IContainerGroup group, EffectsContainerBase effectsContainerBase)
        {
            // The JSON is stored under the custom clipboard format SHEffect, so only code reading
            // that format will see it.
            var json = effectsContainerBase.ToJson(false);
            System.Windows.Clipboard.SetData("SHEffect", json);
        }

        public static void ResetEffect(this IContainerGroup group, EffectsContainerBase effectsContainerBase)
        {
            if(effectsContainerBase is GroupContainer)
            {
                return;
            }

            var index = group.EffectsContainers.IndexOf(effectsContainerBase);
            // Creates a new instance of the same runtime type with its parameterless constructor,
            // keeps the enabled state, description, id and editor expansion, and reapplies
            // defaults for the profile's output mode and platform. ParentProfile must be set.
            var container = (EffectsContainerBase)Activator.CreateInstance(effectsContainerBase.GetType());
            container.IsEnabled = effectsContainerBase.IsEnabled;
            container.Description = effectsContainerBase.Description;
            container.SetDefaults(effectsContainerBase.ParentProfile.OutputMode);
            container.LoadDefaultSettings();
            container.LoadDefaultPlatformSettings(effectsContainerBase.ParentProfile, effectsContainerBase.ParentProfile.Settings);
            container.ContainerId = effectsContainerBase.ContainerId;
            group.EffectsContainers.Replace(effectsContainerBase, container);
            container.EditorExpanded = effectsContainerBase.EditorExpanded;
        }

        public static void SetChildsInfos(this IContainerGroup group)
        {
            foreach(var e in group.EffectsContainers)
            {
                e.SetProfile(group.ParentProfile);
                e.SetParent(group);
                e.SetFeedbackCapabilities(PluginManager.Instance.GameManager.GetFeedbackCapabilities(false), PluginManager.Instance.GameName);
            }
        }

        public static System.Collections.Generic.IEnumerable<EffectsContainerBase> GetAllContainers(this IContainerGroup group, bool includeGroups = false)
        {
            foreach (var c in group.EffectsContainers)
            {
                // A group is yielded before its children only when includeGroups is set; non-group
                // containers are yielded every time.
                if (c is IContainerGroup grp)
                {
                    if(includeGroups)
                    {
                        yield return c;
                    }
                    foreach (var subgrp in GetAllContainers(grp, includeGroups))
                    {
                        yield return subgrp;
                    }
                }
                else
                {
                    yield return c;
                }
            }
        }

        public static void CollectEffectiveEffects(this IContainerGroup rootGroup, System.Collections.Generic.List<Outputs.EffectOutput> targetList)
        {
            // The list is cleared first, so it holds only this walk's result; the root itself is
            // never checked for enabled or muted.
            targetList.Clear();
            TraverseGroup(rootGroup, true, false, targetList);
        }

        private static void TraverseGroup(IContainerGroup group, bool parentEnabled, bool parentMuted, System.Collections.Generic.List<Outputs.EffectOutput> targetList)
        {
            var containers = group.EffectsContainers;
            
            for (int i = 0, c = containers.Count; i < c; i++)
            {
                var container = containers[i];
                
                bool effectiveEnabled = parentEnabled && container.IsEnabled;
                // A disabled or muted container is skipped together with its subtree, because the
                // recursion below is never reached. A muted group hides all of its descendants
                // even when they are unmuted.
                if (!effectiveEnabled) continue;

                bool effectiveMuted = parentMuted || container.IsMuted;
                if (effectiveMuted) continue;

                // Outputs are collected only when they exist and are not disabled; a group is
                // still descended into when its own output is missing or disabled.
                if (container.Output != null && !container.Output.DisableOutput)
                {
                    container.CollectEffectOutputs(targetList);
                }

                if (container is IContainerGroup subGroup)
                {
                    TraverseGroup(subGroup, effectiveEnabled, effectiveMuted, targetList);
                }
            }
        }
    }
}
