/*
 * Helpers shared by every container group: copying, duplicating and resetting a child container,
 * flattening nested groups, and building a group's combined image. GetGroupResult merges each
 * child's result in list order so later children draw on top. It can also put a black backdrop
 * beneath, so nothing from lower layers shows through.
 */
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
        /// Inserts a clone directly after the original, so an original at index 2 yields a clone at
        /// index 3.
        /// </summary>
        public static void CloneLeds(this IMatrixContainerGroup group, MatrixContainerBase LedsContainerBase)
        {
            var currentIndex = group.LedContainers.IndexOf(LedsContainerBase);
            var p = LedsContainerBase.Clone();
            group.LedContainers.Insert(currentIndex + 1, p);
        }
        public static void CopyLeds(this IMatrixContainerGroup group, MatrixContainerBase LedsContainerBase)
        {
            // Serializes the container to JSON and puts it on the clipboard under the custom
            // format name "SHLeds"; the group itself is not touched.
            var json = LedsContainerBase.ToJson(false);
            Clipboard.SetData("SHLeds", json);
        }
        public static void ResetLeds(this IMatrixContainerGroup group, MatrixContainerBase LedsContainerBase)
        {
            // Groups are left as they are; only leaf containers are reset.
            if (LedsContainerBase is GroupContainerBase) return;
            var currentIndex = group.LedContainers.IndexOf(LedsContainerBase);
            // Builds a fresh instance of the same concrete type, which needs a parameterless
            // constructor, then carries over enabled state and description before loading
            // defaults.
            var newContainer = (MatrixContainerBase)System.Activator.CreateInstance(LedsContainerBase.GetType());
            newContainer.IsEnabled = LedsContainerBase.IsEnabled;
            newContainer.Description = LedsContainerBase.Description;
            newContainer.LoadDefaultSettings();
            group.LedContainers.Replace(LedsContainerBase, newContainer);
            // The replacement keeps the original's expanded state in the editor.
            newContainer.EditorExpanded = LedsContainerBase.EditorExpanded;
        }

        /// <summary>
        /// Walks the tree depth first: leaves are always yielded, and a nested group is yielded,
        /// before its own descendants, only when includeGroups is true.
        /// </summary>
        public static IEnumerable<MatrixContainerBase> GetAllContainers(this IMatrixContainerGroup group, bool includeGroups = false)
        {
            foreach (var item in group.LedContainers)
            {
                if (item is IMatrixContainerGroup childGroup)
                {
                    if (includeGroups)
                        yield return item;
                    foreach (var nestedItems in childGroup.GetAllContainers(includeGroups))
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
        public static MultiMatrixResult GetGroupResult(this IMatrixContainerGroup group, LedsGameData data, bool isEnabled, List<RGBMatrixProfile> includedFrom)
        {
            var result = MatrixResultFactory.CreateResult();
            //Compute groupresult by cascading all included containers: each one's pixels are layered
            //over the previous ones, on its own matrix and at its own position.
            foreach (var led in group.LedContainers)
            {
                // Each child gets the same enabled flag as the group, so a disabled group passes
                // that state down.
                result.Merge(0, led.GetResult(data, isEnabled, includedFrom));
            }
            // A black backdrop the size of each result is laid under it. Pixels the children leave
            // empty then overwrite lower layers with black instead of letting them show through.
            // This happens only when enabled.
            if (group.RequireBackgroundClear() && isEnabled)
            {
                //need to clear it with 0,0,0
                var clearResult = MatrixResultFactory.CreateResult();
                var matrices = result.GetResults();
                for (int i = 0; i < matrices.Length; i++)
                {
                    // Only slots that produced a matrix get a backdrop, sized to that matrix.
                    if (matrices[i] != null)
                        clearResult.Fill(i, 0, 0, matrices[i].Width, matrices[i].Height, System.Drawing.Color.Black);
                }
                clearResult.Merge(0, result);
                return clearResult;
            }
            return result;
        }
    }
}
