/*
 * Supplies a geometry that moves nothing, listed as "Add-ons only", not primary and needing no
 * controller. Every query gives an empty or neutral answer: no output axes, no input axes, no
 * haptic components and a zero maximum for any axis, while Update passes the incoming motion state
 * back untouched.
 */
namespace SimHub.Plugins.Motion.Geometry.Null
{
    using System.Collections.Generic;

    using SimHub.Plugins.Motion.Contracts;
    using SimHub.Plugins.Motion.Core;
    using SimHub.Plugins.Motion.Geometry.G2Actuators;
    using SimHub.Plugins.Motion.Models;
    using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

    public class NullGeometry : MotionGeometryBase<GeometrySettingsBase>
    {
        public override bool IsPrimaryGeometry => false;
        public override string Name => "Add-ons only";
        public override bool RequiresController() => false;
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandPuzzle.png";

        public override string SettingsResume => null;

        /// <summary>
        /// Returns 0.0 for every axis rather than null.
        /// </summary>
        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            return 0.0;
        }

        public override HapticPattern GetIdealHapticPattern()
        {
            return HapticPattern.Corner;
        }

        public override IEnumerable<MotionEffectComponent> GetHapticsFromCorners(
            HapticPattern hapticPattern,
            double[] cornerElevation,
            double maxInputValue,
            double cornerDisplacementMm,
            bool clamp = false,
            double[] alternateSourceValues = null)
        {
            // yield break gives an empty sequence, so callers enumerating it get zero items and
            // never null.
            yield break;
        }

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield break;
        }

        public override IEnumerable<MotionAxis> GetInputMotionAxis(
            bool includeConversions = true,
            bool includeDirects = true)
        {
            yield break;
        }

        /// <summary>
        /// Nothing is held in this class to reset.
        /// </summary>
        public override void ResetSetupWarnings()
        {
            
        }

        public override GeometryResult Update(
            ITimeData timeData,
            IMotionState state,
            GeometrySettingsBase currentSettings,
            IMotionInputData currentMotionInputData,
            MotionStateContext motionStateContext)
        {
            // Wraps the given state unchanged in a new result; time data, settings, input and
            // context are ignored, so no per-frame work is done.
            return new GeometryResult { MotionState = state };
        }

        public override void ResetStatesBeforeStarting()
        {
            
        }
    }
}
