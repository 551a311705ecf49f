using System.Collections.Generic;
using System.Windows;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers
{
    public static class IContainerGroupExtensions
    {
        /// <summary>
        /// The clone goes directly after the original. If the container is not in this group,
        /// IndexOf returns -1 and the clone is inserted at the front.
        /// </summary>
        public static void CloneLeds(this IMatrixContainerGroup group, MatrixContainerBase LedsContainerBase)
        {
            var currentIndex = group.LedContainers.IndexOf(LedsContainerBase);
            var p = LedsContainerBase.Clone();
            group.LedContainers.Insert(currentIndex + 1, p);
        }
        public static void CopyLeds(this IMatrixContainerGroup group, MatrixContainerBase LedsContainerBase)
        {
            var json = LedsContainerBase.ToJson(false);
            // Whatever reads the clipboard must ask for the same "SHLeds" format name to get this
            // JSON back.
            Clipboard.SetData("SHLeds", json);
        }
        public static void ResetLeds(this IMatrixContainerGroup group, MatrixContainerBase LedsContainerBase)
        {
            // Groups are left untouched, so only leaf effects are ever reset to defaults.
            if (LedsContainerBase is GroupContainerBase) return;
            var currentIndex = group.LedContainers.IndexOf(LedsContainerBase);
            // The container type needs a public parameterless constructor, or CreateInstance
            // throws.
            var newContainer = (MatrixContainerBase)System.Activator.CreateInstance(LedsContainerBase.GetType());
            newContainer.IsEnabled = LedsContainerBase.IsEnabled;
            newContainer.Description = LedsContainerBase.Description;
            newContainer.LoadDefaultSettings();
            group.LedContainers.Replace(LedsContainerBase, newContainer);
            // Expansion state is restored only after the swap, so the editor keeps the same panel
            // open or closed.
            newContainer.EditorExpanded = LedsContainerBase.EditorExpanded;
        }

        /// <summary>
        /// This is a depth-first flattening. Nested groups are descended into, but the group
        /// objects themselves are never yielded.
        /// </summary>
        public static IEnumerable<MatrixContainerBase> GetAllContainers(this IMatrixContainerGroup group)
        {
            foreach (var item in group.LedContainers)
            {
                if (item is IMatrixContainerGroup childGroup)
                {
                    foreach (var nestedItems in childGroup.GetAllContainers())
                    {
                        yield return nestedItems;
                    }
                }
                else
                {
                    yield return item;
                }
            }
        }
        public static MatrixResult GetGroupResult(this IMatrixContainerGroup group, LedsGameData data, bool isEnabled, List<Profile> includedFrom)
        {
            // Start positions are 1-based while results are 0-based, so StartPositionX 1 becomes
            // PositionX 0.
            var result = new MatrixResult()
            {
                PositionX = group.StartPositionX - 1,
                PositionY = group.StartPositionY - 1
            };
            //Compute groupresult by cascading all included containers
            foreach (var led in group.LedContainers)
            {
                var ledRes = led.GetResult(data, isEnabled, includedFrom);
                // Stack places each child's frame after the previous one. Merge layers the
                // children onto the same area.
                if (group.StackLeftToRight) result.Stack(ledRes);
                else result.Merge(ledRes);
            }
            // A black backdrop the size of the result is laid under it. Pixels the children leave
            // empty then overwrite lower layers with black instead of letting them show through.
            // This happens only when enabled.
            if (group.RequireBackgroundClear() && isEnabled)
            {
                //need to clear it with 0,0,0
                var clearResult = new MatrixResult { PositionX = group.StartPositionX - 1, PositionY = group.StartPositionY - 1 };
                clearResult.Fill(result.Width, result.Height, System.Drawing.Color.Black);
                clearResult.Merge(result, 0);
                return clearResult;
            }
            return result;
        }
    }
}
