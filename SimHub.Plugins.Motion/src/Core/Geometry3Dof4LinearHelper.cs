/*
 * Converts a heave, pitch and roll state into extension percentages for four actuators, one at
 * each corner of a rig whose front and rear widths may differ. GetDisplacementsPercent first
 * computes the leg extensions for the raw input and measures peak usage against the limited
 * stroke. ActiveDownScaler then picks a scale from that usage. When the scale is below 1, a binary
 * search finds a factor in 0..1 for the primary motion and offsets whose usage matches the scaled
 * target. The legs are then recomputed with that factor and returned with the adjusted state, the
 * transform matrix and the center-of-rotation offset. The factor is kept between calls and reused
 * when no search runs or the search fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GameReaderCommon;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Models;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Core
{
    /// <summary>
    /// Carries the per-leg -1..1 displacements in corner order, together with the state that
    /// produced them, the combined heave, pitch and roll matrix, and the offset that was used.
    /// </summary>
    public class Geometry3Dof4LinearHelperResult
    {
        public double[] displacements;
        public IMotionState finalState;

        public readonly DMatrix4x4 matrix;
        public readonly CenterOfRotationOffsetBase cOROffset;

        public Geometry3Dof4LinearHelperResult(double[] displacements, IMotionState finalState, DMatrix4x4 matrix, CenterOfRotationOffsetBase cOROffset)
        {
            this.displacements = displacements;
            this.finalState = finalState;
            this.matrix = matrix;
            this.cOROffset = cOROffset;
        }
    }

    public class Geometry3Dof4LinearHelper
    {
        private DVector3 zero = new DVector3(0, 0, 0);                                                              // 3D point(line point)
        private DVector3 planeNormal = new DVector3(0, 0, 1);                                                       // The normal is an outward vector to the right angled from the reference point

        /// <summary>
        /// 1 = Full relocation of primary COR
        /// </summary>
        private double OffsetWeight = 0.05;
        private DVector3 rigOrientationVector = new DVector3(0, 0, 1);                              // The default orientation of the rig. This is the direction of the vector that points to the top of the 6dof rig
        public ActiveDownScaler ActiveDownScaler { get; } = new ActiveDownScaler();

        /// <summary>
        /// Factor that was last applied to the primary motion and offsets. It holds the default 0
        /// until a call sets it.
        /// </summary>
        private double lastValidInputScale;

        public double LastScaleUsed => ActiveDownScaler.LastScaleUsed;

        public double LastWantedScale => ActiveDownScaler.LastWantedScale;

        public Geometry3Dof4LinearHelperResult GetDisplacementsPercent(double rigLength, double rigFrontWidth, double actuatorLength, double actuatorLengthLimit, IMotionState state,
            ITimeData timeData, double actuatorSafetyRangePercent, double actuatorSafetyRangePredictionPercent, CenterOfRotationOffsetBase COROffset = null,
            MeasurementMethod measurementMethod = MeasurementMethod.Projection, double heaveOffset = 0, double pitchOffset = 0, double rollOffset = 0, double? rigWidthRear = null)
        {
            // Without a rear width the rig is treated as a rectangle.
            var rearWidth = rigWidthRear ?? rigFrontWidth;
            var frontWidth = rigFrontWidth;

            try
            {
                COROffset = COROffset ?? new CenterOfRotationOffsetBase();
                var originalInput = new SixDofInput()
                {
                    Heave = state.HeaveMm,
                    Pitch = state.PitchDegrees,
                    Roll = state.RollDegrees,

                    PitchOffset = pitchOffset,
                    RollOffset = rollOffset
                };

                var lastInput = originalInput.Clone();

                // First pass with the unscaled input, used only to measure how much stroke it
                // would need.
                var result = GetLegExtensions(rigLength, frontWidth, rearWidth, actuatorLength, COROffset, originalInput, measurementMethod, heaveOffset);
                var usage = GetUsage(actuatorLength, actuatorLengthLimit, result.legs, heaveOffset);

                // The percent settings are divided by 100, so 10 becomes 0.1. The returned array
                // is ignored, and only LastScaleUsed is read afterwards.
                ActiveDownScaler.ScaleMe(new double[] { usage }, timeData, actuatorSafetyRangePercent / 100, actuatorSafetyRangePredictionPercent / 100);
                // Usage the reduced motion should reach. For example, a usage of 1.2 with a scale
                // of 0.8 gives a target of 0.96.
                var valueToSearchFor = usage * ActiveDownScaler.LastScaleUsed;

                if (ActiveDownScaler.LastScaleUsed < 1)
                {
                    // When IsPrimaryandOffsetsZero reports true, no search runs and
                    // lastValidInputScale keeps its value from an earlier call.
                    if (!originalInput.IsPrimaryandOffsetsZero())
                    {
                        // Each guess scales the primary values and offsets with OffsetWeight and
                        // reruns the same geometry. The usage returned is what the search compares
                        // with the target, between the bounds 0 and 1, with 0.0001 and 20 passed
                        // as its remaining arguments.
                        var foundValueResult = BinarySearchUtil.FindValue((guess) =>
                            {
                                //Start low, and then add base from there
                                var currentValueCorrectionFactor = originalInput.ScalePrimaryAndOffest(guess, OffsetWeight);
                                var x = GetLegExtensions(rigLength, frontWidth, rearWidth, actuatorLength, COROffset, currentValueCorrectionFactor, measurementMethod, heaveOffset);

                                var newUsage = GetUsage(actuatorLength, actuatorLengthLimit, x.legs, heaveOffset);

                                return newUsage;
                            },
                            valueToSearchFor, 0.0, 1.0, 0.0001, 20);

                        // A failed search logs a warning and leaves the previous factor in place.
                        if (foundValueResult.Found == false)
                        {
                            MotionLogging.Current.Warn("Binary search did not converge to an acceptable solution.");
                        }
                        else
                        {
                            lastValidInputScale = foundValueResult.ResultValue;
                        }
                    }
                }
                else
                {
                    // No reduction is needed, so the input passes through at full size.
                    lastValidInputScale = 1;
                }

                lastInput = originalInput.ScalePrimaryAndOffest(lastValidInputScale, OffsetWeight);

                // Final pass with the chosen factor. These legs and this matrix are the ones
                // returned.
                result = GetLegExtensions(rigLength, frontWidth, rearWidth, actuatorLength, COROffset, lastInput, measurementMethod, heaveOffset);

                // Pitch and roll also include the change in offsets caused by scaling. For
                // example, a pitch offset of 2 reduced to 1.5 lowers the reported pitch by 0.5.
                var finalState = new MotionState(state)
                {
                    HeaveMm = lastInput.Heave,
                    PitchDegrees =
                        lastInput.Pitch
                        + (lastInput.PitchOffset - originalInput.PitchOffset)
                        ,
                    RollDegrees =
                        lastInput.Roll
                        + (lastInput.RollOffset - originalInput.RollOffset)

                };

                // At rest both measurement methods give an extension of actuatorLength/2. With
                // Offset returning the 0..1 position within 0..actuatorLength, the ×2−1 step makes
                // mid-stroke 0 and the stroke ends -1 and 1.
                return new Geometry3Dof4LinearHelperResult(result.legs.Select((i) =>
                {
                    return (MathExtensions.Offset(0, actuatorLength, i, false) * 2.0) - 1.0;
                }).ToArray(), finalState, result.Matrix, COROffset);
            }
            catch (Exception e)
            {
                // The input state is logged as JSON with the exception, and the exception is
                // rethrown unchanged.
                MotionLogging.Current.Error(e.ToString() + state.ToJson(false));
                throw;
            }
        }
        /// <summary>
        /// Returns the largest absolute -1..1 position of any leg inside the range from
        /// MovingRangeHelper.GetLimitedRange, which takes the length limit and heave offset into
        /// account. This is the value ActiveDownScaler measures against full scale.
        /// </summary>
        private static double GetUsage(double actuatorLength, double actuatorLengthLimit, double[] result, double heaveOffsetMm)
        {
            var range = MovingRangeHelper.GetLimitedRange(0, actuatorLength, actuatorLengthLimit, heaveOffsetMm);

            return result
                .Select((i) => MathExtensions.Offset(range.Lower, range.Upper, i, false) * 2.0 - 1.0)
                .Select((i) => Math.Abs(i))
                .Max();
        }

        /// <summary>
        /// The offset rotation turns the corners about the origin first. The primary pitch and roll
        /// then turn them about the center-of-rotation point, and the heave translation moves them
        /// last. The combined matrix of all three is returned for callers.
        /// </summary>
        private (double[] legs, DMatrix4x4 Matrix) GetLegExtensions(double rigLength, double frontWidth, double rearWidth, double actuatorLength, CenterOfRotationOffsetBase COROffset, SixDofInput state, MeasurementMethod measurementMethod, double heaveOffsetMm)
        {
            double[] extensions = new double[4];

            // Create a list to store the modified corners
            var modifiedCorners = GetCorners(rigLength, frontWidth, rearWidth, measurementMethod == MeasurementMethod.Projection ? actuatorLength / 2 : 0);

            // Create a Vector3 for the yaw center of rotation
            DVector3 cor = new DVector3(COROffset.GetEffectiveCenterOfRotationFrontOffset(), COROffset.GetEffectiveCenterOfRotationRightOffset(), 0);

            // Calculate the pitch and roll matrix and offset matrix

            DMatrix4x4 pitchandRollMatrixOffset = GetPitchAndRollMatrix(state.PitchOffset, state.RollOffset);
            // Offsets and primary motion are built as separate matrices, so that they can pivot
            // about different points below.
            DMatrix4x4 pitchandRollMatrix = GetPitchAndRollMatrix(state.Pitch, state.Roll);

            // Create a translation matrix for the z axis
            var zAxisTranslationMatrix = DMatrix4x4.CreateTranslation(0, 0, state.Heave + heaveOffsetMm);

            // Combine the matrices
            var combinedMatrix = zAxisTranslationMatrix * pitchandRollMatrix * pitchandRollMatrixOffset;

            // The rig's up vector (0,0,1) is passed through the combined transform. It serves as
            // the direction along which each corner is projected onto the base plane.
            DVector3 PrimaryCOR = RotatePointWithPitchAndRoll(rigOrientationVector, zero, combinedMatrix);

            // Go through and calculate the extension of each leg        
            for (int i = 0; i < modifiedCorners.Count; i++)
            {
                // Create a 3DOF offset vector
                DVector3 point = RotatePointWithPitchAndRoll(RotatePointWithPitchAndRoll(modifiedCorners[i], zero, pitchandRollMatrixOffset), cor, zAxisTranslationMatrix * pitchandRollMatrix);

                // Projection measures the distance from the moved corner along that direction to
                // the plane z = 0. At rest a corner at height L/2 with direction (0,0,1) meets the
                // plane at z = 0, giving L/2. The sign follows the corner's height.
                if (measurementMethod == MeasurementMethod.Projection)
                {
                    // Calculate where the intersection point is
                    var primaryToActuatorPoint = FindIntersection(point, PrimaryCOR, planeNormal);

                    // Calculate the distance from this intersection point to the connector point
                    var fromCorToPlane = primaryToActuatorPoint - point;
                    double typeUnsure = fromCorToPlane.Length();

                    // To make it negative in case it goes down
                    extensions[i] = typeUnsure * (point.Z < 0 ? -1 : 1);
                }
                else if (measurementMethod == MeasurementMethod.Distance)
                {
                    // Distance measures from an anchor point 8 actuator lengths below the corner
                    // and then removes those 8 lengths. At rest this gives 0 + L/2, and a corner
                    // raised by 10 gives about L/2 + 10.
                    var modifiableZ = modifiedCorners[i];

                    modifiableZ.Z = -actuatorLength * 8;
                    var fromCorToPlane = modifiableZ - point;

                    var typeUnsure = fromCorToPlane.Length() - (actuatorLength * 8);

                    extensions[i] = typeUnsure + actuatorLength / 2;
                }
            }

            return (extensions, combinedMatrix);
        }

        /// <summary>
        /// The order front-left, front-right, rear-left, rear-right sets the order of the extension
        /// and displacement arrays. Left corners have negative y.
        /// </summary>
        private static List<DVector3> GetCorners(double rigLength, double frontWidth, double rearWidth, double defaultCornerHeight)
        {
            List<DVector3> corners = new List<DVector3>
            {
                // Front-left corner
                new DVector3(rigLength / 2, -frontWidth / 2, defaultCornerHeight),
                // Front-right corner
                new DVector3(rigLength / 2, frontWidth / 2, defaultCornerHeight),
                // Rear-left corner
                new DVector3(-rigLength / 2, -rearWidth / 2, defaultCornerHeight),
                // Rear-right corner
                new DVector3(-rigLength / 2, rearWidth / 2, defaultCornerHeight),
            };
            return corners;
        }
        /// <returns>The intersection between the Plane and Line</returns>
        private static DVector3 FindIntersection(DVector3 linePoint, DVector3 lineDirection, DVector3 planeNormal)
        {
            lineDirection = DVector3.Normalize(lineDirection);
            planeNormal = DVector3.Normalize(planeNormal);
            var t = -DVector3.Dot(planeNormal, linePoint) / DVector3.Dot(planeNormal, lineDirection);
            return linePoint + t * lineDirection;
        }

        /// <summary>
        /// Roll is negated. Pitch goes into the yaw slot and roll into the pitch slot of
        /// CreateFromYawPitchRoll, so the axes they turn about follow that method's convention.
        /// </summary>
        private static DMatrix4x4 GetPitchAndRollMatrix(double pitchDegrees, double rollDegrees)
        {
            var pitch = GeometryUtilities.DegreeToRadian(pitchDegrees);
            var roll = GeometryUtilities.DegreeToRadian(-rollDegrees);

            return CreateFromXYZRotations(pitch, roll, 0);
        }

        /// <summary>
        /// Shifts the point so that the center is the origin, applies the matrix and shifts it
        /// back. Any translation in the matrix is applied as well.
        /// </summary>
        private static DVector3 RotatePointWithPitchAndRoll(DVector3 point, DVector3 center, DMatrix4x4 pitchRollMatrix)
        {
            return DVector3.Transform(point - center, pitchRollMatrix) + center;
        }

        private static DMatrix4x4 CreateFromXYZRotations(double X, double Y, double Z)
        {
            return DMatrix4x4.CreateFromYawPitchRoll(X, Y, Z);
        }
    }

}
