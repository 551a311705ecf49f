/*
 * Provides editing and evaluation helpers for any IContainerGroup. The clone, copy and reset
 * helpers act on one child container in the group's LedContainers list. GetAllContainers walks
 * nested groups depth-first and lazily. GetGroupResult asks each child in LedContainersReadonly
 * for its result and combines them into one LedResult, with an optional black underlay.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using System;
using System.Windows;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers
{
    public static class IContainerGroupExtensions
    {

        /// <summary>
        /// Places the clone directly after the original, so it appears next to it in the list.
        /// </summary>
        public static void CloneLeds(this IContainerGroup group, LedsContainerBase LedsContainerBase)
        {
            int index = group.LedContainers.IndexOf(LedsContainerBase);
            var newContainer = LedsContainerBase.Clone();
            group.LedContainers.Insert(index + 1, newContainer);
        }

        public static void CopyLeds(this IContainerGroup group, LedsContainerBase LedsContainerBase)
        {
            var json = TaltaZa.JsonExtensions.ToJson(LedsContainerBase);
            // Puts the JSON on the clipboard under the custom "SHLeds" format name; WPF's
            // Clipboard must be called from an STA thread.
            Clipboard.SetData("SHLeds", json);

        }
        /// <summary>
        /// Group containers reset themselves in place; any other container is swapped for a fresh
        /// default instance of the same runtime type.
        /// </summary>
        public static void ResetLeds(this IContainerGroup group, LedsContainerBase LedsContainerBase)
        {
            if (LedsContainerBase is GroupContainerBase groupContainer)
            {
                groupContainer.ResetGroup();
            }
            else
            {
                var index = group.LedContainers.IndexOf(LedsContainerBase);

                // Activator.CreateInstance needs a public parameterless constructor on the runtime
                // type.
                var newContainer = (LedsContainerBase)Activator.CreateInstance(LedsContainerBase.GetType());
                newContainer.IsEnabled = LedsContainerBase.IsEnabled;
                newContainer.Description = LedsContainerBase.Description;
                newContainer.LoadDefaultSettings();
                newContainer.CheckRestrictedColorSetIntegrity();

                group.LedContainers.Replace(LedsContainerBase, newContainer);
                // EditorExpanded is copied only after the swap; IsEnabled and Description are
                // copied before defaults load.
                newContainer.EditorExpanded = LedsContainerBase.EditorExpanded;
            }

        }

        public static IEnumerable<LedsContainerBase> GetAllContainers(this IContainerGroup group, bool includeGroups = false)
        {
            foreach (var container in group.LedContainers)
            {
                if (container is IContainerGroup grp)
                {
                    if (includeGroups)
                        yield return container;
                    // The recursion passes true, so groups below the top level are yielded even
                    // when includeGroups is false.
                    foreach (var subContainer in grp.GetAllContainers(true))
                    {
                        yield return subContainer;
                    }
                }
                else
                    yield return container;
            }
        }

        public static LedResult GetGroupResult(this IContainerGroup group, LedsGameData data, bool isEnabled, List<Profile> includedFrom)
        {
            LedResult result = new LedResult(group.HSLPreference) { Position = group.StartPosition - 1 };

            foreach (var led in group.LedContainersReadonly.Values)
            {
                var containerResult = led.GetResult(data, isEnabled, includedFrom);
                if (group.StackLeftToRight)
                {
                    result.Stack(containerResult);
                }
                else
                {
                    result.Merge(containerResult);
                }
            }
            // If the highest LED index is 4, five black LEDs are filled, and the combined result
            // is merged over them at offset 0.
            if (group.RequireBackgroundClear() && isEnabled)
            {
                LedResult blackBackground = new LedResult(group.HSLPreference) { Position = group.StartPosition - 1 };
                blackBackground.Fill(result.GetMaximumLedIndex() + 1, System.Drawing.Color.Black);
                blackBackground.Merge(result, 0);
                return blackBackground;
            }

            return result;
        }
    }
}
