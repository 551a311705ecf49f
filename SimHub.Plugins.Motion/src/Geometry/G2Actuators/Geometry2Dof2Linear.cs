using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.G2Actuators
{
    /// <summary>
    /// Settings of the two side linear actuators: their stroke, the spacing between them and their
    /// distance in front of the pitch pivot, in mm.
    /// </summary>
    public class Geometry2Dof2LinearGeometrySettings : AxisLimitingGeometrySettingsBase
    {
        public double ActuatorsStroke { get; set; } = 100;
        public double ActuatorsSpacing { get; set; } = 600;
        public double PivotToActuatorsDistance { get; set; } = 600;
    }

    /// <summary>
    /// Two linear actuators, left and right, in front of a pivot: pitch moves both alike, roll
    /// moves them apart (a roll to the right lowers the right side), heave and the direct side axes
    /// add to both. Outputs are fractions of half stroke in [-1, 1].
    /// </summary>
    public class Geometry2Dof2Linear : MotionGeometryBase<Geometry2Dof2LinearGeometrySettings>
    {
        public override bool IsPrimaryGeometry => true;

        [JsonIgnore]
        public override string Name => "2 DOFs / 2 actuators";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/2Dof2LinearPreview.png";

        public override string SettingsResume => $"Stroke {Settings.ActuatorsStroke:0}mm, Spacing {Settings.ActuatorsSpacing:0}mm";

        [JsonIgnore]
        public override Control SettingsControl => new UI.Geometry2Dof2LinearSettings { Geometry = this };

        public override HapticPattern GetIdealHapticPattern() => HapticPattern.LeftRight;

        /// <summary>
        /// The left side takes the front and rear left corners, the right side the right corners.
        /// </summary>
        public override IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[] alternateSourceValues = null)
        {
            var source = alternateSourceValues ?? cornerElevation;
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.SideLeftMm, (source[0] + source[2]) / 2, (cornerElevation[0] + cornerElevation[2]) / 2, maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.SideRightMm, (source[1] + source[3]) / 2, (cornerElevation[1] + cornerElevation[3]) / 2, maxInputValue, cornerDisplacementMm, clamp);
        }

        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return MotionAxis.PitchDegrees;
            yield return MotionAxis.RollDegrees;
            yield return MotionAxis.HeaveMm;
            if (includeDirects)
            {
                yield return MotionAxis.SideLeftMm;
                yield return MotionAxis.SideRightMm;
            }
        }

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.LinearSideLeft;
            yield return ActuatorRole.LinearSideRight;
        }

        /// <summary>
        /// The largest value of the axis that one actuator can reach alone from its centre.
        /// </summary>
        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            double half = Settings.ActuatorsStroke / 2;
            switch (motionAxis)
            {
                case MotionAxis.PitchDegrees:
                    return Math.Asin(Math.Min(1, half / Settings.PivotToActuatorsDistance)) * 180 / Math.PI;
                case MotionAxis.RollDegrees:
                    return Math.Asin(Math.Min(1, half / (Settings.ActuatorsSpacing / 2))) * 180 / Math.PI;
                case MotionAxis.HeaveMm:
                case MotionAxis.SideLeftMm:
                case MotionAxis.SideRightMm:
                    return half;
            }
            return null;
        }

        public override GeometryResult Update(ITimeData timeData, IMotionState state, Geometry2Dof2LinearGeometrySettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            state = currentSettings.AxisLimitingSettings.Limit(state, timeData);
            var motionState = new MotionState(state);
            var result = new GeometryResult { MotionState = motionState };

            double pitch = Math.Sin(state.PitchDegrees * Math.PI / 180) * currentSettings.PivotToActuatorsDistance;
            double roll = Math.Sin(state.RollDegrees * Math.PI / 180) * currentSettings.ActuatorsSpacing / 2;
            double left = pitch + roll + state.HeaveMm + state.SideLeftMm;
            double right = pitch - roll + state.HeaveMm + state.SideRightMm;

            double half = currentSettings.ActuatorsStroke / 2;
            result.SetAxisPosition(ActuatorRole.LinearSideLeft, currentSettings.ActuatorsStroke, ActuatorMovementUnit.Mm, (left / half).Clamp(-1, 1));
            result.SetAxisPosition(ActuatorRole.LinearSideRight, currentSettings.ActuatorsStroke, ActuatorMovementUnit.Mm, (right / half).Clamp(-1, 1));
            return result;
        }

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {
        }
    }
}
