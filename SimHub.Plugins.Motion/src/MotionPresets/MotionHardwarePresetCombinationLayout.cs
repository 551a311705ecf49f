/*
 * Decides whether a set of motion hardware presets can be combined, and which preset, if any, must
 * have its primary axes moved to the secondary target. TryCreate classifies the presets, picks at
 * most one to move, then replays every output axis with that move applied and rejects any
 * collision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.MotionPresets
{
    internal class MotionHardwarePresetCombinationLayout
    {
        private MotionHardwarePresetCombinationLayout(int? secondaryPresetIndex)
        {
            SecondaryPresetIndex = secondaryPresetIndex;
        }

        public int? SecondaryPresetIndex { get; }

        public bool IsMovedToSecondary(int presetIndex)
        {
            return SecondaryPresetIndex == presetIndex;
        }

        public static bool TryCreate(
            IEnumerable<MotionHardwarePreset> presets,
            out MotionHardwarePresetCombinationLayout layout)
        {
            // Materialized once so that the indices used below stay the same across every pass.
            var presetList = presets.ToList();
            var taken = presetList
                .Where(preset => preset.HasPrimaryGeometry(MotionTarget.Primary) &&
                                 !preset.CanUsePrimaryGeometryAsSecondary())
                .ToList();
            var standalone = presetList
                .Where(preset => preset.CanUsePrimaryGeometryAsSecondary())
                .ToList();
            var existingSecondaryCount = presetList.Count(
                preset => preset.HasPrimaryGeometry(MotionTarget.Secondary));

            // More than one fixed-primary preset, or more than one preset already on the secondary
            // target, cannot be combined.
            if (taken.Count > 1 || existingSecondaryCount > 1)
            {
                layout = null;
                return false;
            }

            int? secondaryPresetIndex;
            if (taken.Count == 0)
            {
                if (standalone.Count > 2)
                {
                    layout = null;
                    return false;
                }

                // With no fixed-primary preset, the first movable preset keeps the primary target
                // and the second one moves. For example, movable presets at indices 0 and 2 give
                // index 2. With fewer than two, Skip(1) leaves nothing and the result is null.
                secondaryPresetIndex = presetList
                    .Select((preset, index) => new { preset, index })
                    .Where(entry => entry.preset.CanUsePrimaryGeometryAsSecondary())
                    .Skip(1)
                    .Select(entry => (int?)entry.index)
                    .FirstOrDefault();
            }
            else
            {
                if (standalone.Count > 1)
                {
                    layout = null;
                    return false;
                }

                // With one fixed-primary preset, the single movable preset, if present, goes to
                // secondary.
                var standaloneIndex = presetList.FindIndex(
                    preset => preset.CanUsePrimaryGeometryAsSecondary());
                secondaryPresetIndex = standaloneIndex >= 0 ? standaloneIndex : null;
            }

            // A moved preset would share the secondary target with the preset already there.
            if (secondaryPresetIndex.HasValue && existingSecondaryCount > 0)
            {
                layout = null;
                return false;
            }

            layout = new MotionHardwarePresetCombinationLayout(secondaryPresetIndex);
            var occupied = new HashSet<(MotionTarget Target, SimHub.Plugins.Motion.Outputs.ActuatorOrdering.ActuatorRole Role)>();
            for (var index = 0; index < presetList.Count; index++)
            {
                foreach (var axis in presetList[index].GetOutputAxes())
                {
                    // Only the moved preset's Primary axes are remapped; its other axes keep their
                    // target.
                    var effectiveAxis = layout.IsMovedToSecondary(index) &&
                                        axis.Item1 == MotionTarget.Primary
                        ? (MotionTarget.Secondary, axis.Item2)
                        : axis;
                    // The same target and role pair coming from two presets means the combination
                    // cannot be used.
                    if (!occupied.Add(effectiveAxis))
                    {
                        layout = null;
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
