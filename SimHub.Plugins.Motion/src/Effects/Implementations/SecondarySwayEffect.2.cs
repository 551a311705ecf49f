/*
 * Reuses the sway-to-roll computation unchanged but drives the secondary platform, syncing its
 * settings from the primary SwayEffect and loading that effect's defaults.
 */
using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Attributes;
using SimHub.Plugins.Motion.Models;
using System;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class SecondarySwayEffect : SwayEffect
    {
        public override System.Type GetSyncParentEffectType() => typeof(SwayEffect);

        public override Type LoadDefaultsFromType() => typeof(SwayEffect);

        public override MotionTarget MotionTarget => MotionTarget.Secondary;

    }
}
