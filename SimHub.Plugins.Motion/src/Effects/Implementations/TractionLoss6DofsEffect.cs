/*
 * Sets up the extra-axis traction loss effect to drive yaw on a six-DOF platform, with processing
 * left to the base class. It fixes the output axis to YawDegrees, sets the unit, and chooses
 * defaults. The effect syncs with TractionLossEffect and is offered only when the geometry exposes
 * a YawDegrees input axis.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using GameReaderCommon;
using System;
using System.Linq;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class TractionLoss6DofsEffect : ExtraAxisTractionLossEffect, ITunableEffect
    {
        public override Type GetSyncParentEffectType() => typeof(TractionLossEffect);

        public TractionLoss6DofsEffect()
        {
        }

        protected override void InitSettings(ExtraAxisTractionLossEffectSettings initializedSettings)
        {
            // Only the axis is given here; no unit kind is passed, unlike the surge and sway
            // effects.
            initializedSettings.SetMotionUnits(MotionAxis.YawDegrees);
        }

        /// <summary>
        /// Returns null, so no axis icon is supplied.
        /// </summary>
        public override string AxisIcon => null;
        public override string Name => "Rear Traction loss to yaw";
        public override string Description => "Left/Right sideways slip to yaw";
        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;
        public override MotionAxis OutputAxis => MotionAxis.YawDegrees;

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry is not Geometry.Composites.GenericGeometryNull && (geometry?.GetInputMotionAxis(true)?.Any(i => i == MotionAxis.YawDegrees) ?? false);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.EnableDynamicRangeCompression = true; 
            // Flight games keep compression but turn the acceleration filter off.
            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.AccelerationFilter.Enabled = false;
            }
            // With sync on, settings follow the TractionLossEffect parent.
            SyncWithParentEffect = true;
        }

    }
}
