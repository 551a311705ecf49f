/*
 * Collects the outcome of a geometry pass: a position with unit, range, crank length and boost
 * flag for each actuator role, unscaled centres per role, and a set of motion compensation values
 * with their rotation centres. Producers fill it through SetAxisPosition and the public setters,
 * and consumers read positions through the OrDefault getters, which fall back to a caller-given
 * value for absent roles. MergeWith adds another partial result into this one in place, summing
 * numbers and OR-ing flags. Mix builds a new, blended result, AverageAndReplace folds two roles
 * into one, and Clone copies the result with its own axis dictionary.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry
{
    public class GeometryResult : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private so that positions are written only through SetAxisPosition, MergeWith,
        /// AverageAndReplace and Mix; readers get the read-only Axis view.
        /// </summary>
        private Dictionary<ActuatorRole, ActuatorPosition> _Axis { get; set; } = new Dictionary<ActuatorRole, ActuatorPosition>();
        /// <summary>
        /// Summed by MergeWith and blended by Mix like the positions, but it keeps entries even
        /// when their value is zero.
        /// </summary>
        public Dictionary<ActuatorRole, double> UnscaledAxisCenter { get; } = new Dictionary<ActuatorRole, double>();
        public IReadOnlyDictionary<ActuatorRole, ActuatorPosition> Axis => _Axis;
        /// <summary>
        /// Replaces any earlier entry for the role, dropping its boost state; a null crankLength is
        /// stored as 0.
        /// </summary>
        public void SetAxisPosition(ActuatorRole role, double range, ActuatorMovementUnit Unit, double axisValue, double? crankLength = null,bool acceptBoost = false)
        {
            _Axis[role] = new ActuatorPosition()
            {
                Position = axisValue,
                Range = range,
                Unit = Unit,
                CrankLength = crankLength ?? 0,
                CanBeBoosted = acceptBoost,
            };
        }

        /// <summary>
        /// Prefers the boosted position, then the plain position, then defaultValue when the role
        /// has no entry.
        /// </summary>
        public double GetBoostedAxisValueOrDefault(ActuatorRole role, double defaultValue)
        {
            var axis = _Axis.GetValueOrDefault(role, null);
            return axis?.BoostedPosition ?? axis?.Position ?? defaultValue;
        }

        /// <summary>
        /// Ignores any boosted value; a role with no entry returns defaultValue.
        /// </summary>
        public double GetAxisValueOrDefault(ActuatorRole role, double defaultValue)
        {
            return _Axis.GetValueOrDefault(role, null)?.Position ?? defaultValue;
        }

        public IMotionState MotionState { get; set; }
        public IMotionState FinalMotionState { get; set; }

        public double MotionCompensationTLYaw { get; set; }
        public double MotionCompensationYawGeneratedSurge { get; set; }
        public double MotionCompensationYawGeneratedSway { get; set; }
        public bool MotionCompensationHasTLYaw { get; set; }
        public bool MotionCompensationHasPrimaryYaw { get; set; }
        public bool MotionCompensationHasDedicatedYaw { get; set; }
        public bool MotionCompensationDedicatedYawUnlimited { get; set; }
        public double MotionCompensationFloorYawAxis { get; set; }
        public RotationCenter MotionCompensationFloorYawAxisRotationCenter { get; set; } = new RotationCenter();
        public double MotionCompensationYawDistanceToPivot { get; set; }
        public RotationCenter MotionCompensationRotationCenter { get; set; } = new RotationCenter();
        public RotationCenter MotionCompensationYawRotationCenter { get; set; } = new RotationCenter();
        public double MotionCompensationFixedDistanceToFloor { get; set; }
        public double MotionCompensationTLSway { get; set; }

        public double MotionCompensationTopSurgeAxis { get; set; }
        public double MotionCompensationFloorSurgeAxis { get; set; }
        public double MotionCompensationTopHeaveAxis { get; set; }
        public double MotionCompensationFloorHeaveAxis { get; set; }
        public double MotionCompensationTopPitchAxis { get; set; }
        public double MotionCompensationFloorPitchAxis { get; set; }
        public RotationCenter MotionCompensationTopPitchAxisRotationCenter { get; set; } = new RotationCenter();
        public RotationCenter MotionCompensationFloorPitchAxisRotationCenter { get; set; } = new RotationCenter();
        public double MotionCompensationTopRollAxis { get; set; }
        public double MotionCompensationFloorRollAxis { get; set; }
        public RotationCenter MotionCompensationTopRollAxisRotationCenter { get; set; } = new RotationCenter();
        public RotationCenter MotionCompensationFloorRollAxisRotationCenter { get; set; } = new RotationCenter();

        public double MotionCompensationTopSurgeSecondaryAxis { get; set; }
        public double MotionCompensationFloorSurgeSecondaryAxis { get; set; }

        /// <summary>
        /// Each aggregate combines the top and floor values with the MaxAbs extension. Yaw has only
        /// a floor axis, so its value is used directly.
        /// </summary>
        public double AggregatedMotionCompensationDedicatedSurge => MotionCompensationTopSurgeAxis.MaxAbs(MotionCompensationFloorSurgeAxis);
        public double AggregatedMotionCompensationDedicatedSurgeSecondary => MotionCompensationTopSurgeSecondaryAxis.MaxAbs(MotionCompensationFloorSurgeSecondaryAxis);
        public double AggregatedMotionCompensationDedicatedHeave => MotionCompensationTopHeaveAxis.MaxAbs(MotionCompensationFloorHeaveAxis);
        public double AggregatedMotionCompensationDedicatedSway => MotionCompensationTopSwayAxis.MaxAbs(MotionCompensationFloorSwayAxis);
        public double AggregatedMotionCompensationDedicatedPitch => MotionCompensationTopPitchAxis.MaxAbs(MotionCompensationFloorPitchAxis);
        public double AggregatedMotionCompensationDedicatedRoll => MotionCompensationTopRollAxis.MaxAbs(MotionCompensationFloorRollAxis);
        public double AggregatedMotionCompensationDedicatedYaw => MotionCompensationFloorYawAxis;

        /// <summary>
        /// Null means no external value was supplied; MergeWith keeps the null until some merged
        /// result carries a value.
        /// </summary>
        public double? MotionCompensationExternalYaw { get; set; }
        public double? MotionCompensationExternalPitch { get; set; }
        public double? MotionCompensationExternalRoll { get; set; }


        /// <summary>
        /// MergeWith and Mix do not read or write the overflow percentages or the spike limiter
        /// figures below.
        /// </summary>
        public double PrimaryOverflowPercent { get; set; }
        public double PitchOverflowPercent { get; set; }
        public double RollOverflowPercent { get; set; }

        /// <summary>
        /// Left out of Newtonsoft.Json serialization.
        /// </summary>
        [JsonIgnore]
        public List<PrimaryAxisState> PrimaryAxisStates { get; internal set; }
        [JsonIgnore]
        public List<PrimaryAxisState> BeltAxisStates { get; internal set; }

        public int AngularSpikeLimiterHits { get; internal set; }
        public int StrokeSpikeLimiterHits { get; internal set; }

        public double AngularSpikeLimiterTime { get; internal set; }
        public double StrokeSpikeLimiterTime { get; internal set; }
        public double MotionCompensationTopSwayAxis { get; internal set; }
        public double MotionCompensationFloorSwayAxis { get; internal set; }


        /// <summary>
        /// Sums the other result into this one, role by role, so the order of merges affects only
        /// the rotation centres.
        /// </summary>
        internal void MergeWith(GeometryResult extraAxisResult)
        {
            foreach (var axis in extraAxisResult.Axis)
            {
                // Adds to the position of the existing entry in place and keeps that entry's unit,
                // range, crank length and boost flag.
                if (Axis.ContainsKey(axis.Key))
                {
                    _Axis[axis.Key].Position += axis.Value.Position;
                }
                else
                {
                    // Stores the other result's ActuatorPosition instance itself, without copying
                    // it.
                    _Axis[axis.Key] = axis.Value;
                }
            }

            foreach (var axis in extraAxisResult.UnscaledAxisCenter)
            {
                if (UnscaledAxisCenter.ContainsKey(axis.Key))
                {
                    UnscaledAxisCenter[axis.Key] += axis.Value;
                }
                else
                {
                    UnscaledAxisCenter[axis.Key] = axis.Value;
                }
            }

            MotionCompensationTLSway += extraAxisResult.MotionCompensationTLSway;
            MotionCompensationTLYaw += extraAxisResult.MotionCompensationTLYaw;
            MotionCompensationYawGeneratedSurge += extraAxisResult.MotionCompensationYawGeneratedSurge;
            MotionCompensationYawGeneratedSway += extraAxisResult.MotionCompensationYawGeneratedSway;
            MotionCompensationYawDistanceToPivot += extraAxisResult.MotionCompensationYawDistanceToPivot;
            
            // Flags are OR-ed, so once any merged result sets one, it stays true.
            MotionCompensationHasTLYaw = MotionCompensationHasTLYaw || extraAxisResult.MotionCompensationHasTLYaw;
            MotionCompensationHasPrimaryYaw = MotionCompensationHasPrimaryYaw || extraAxisResult.MotionCompensationHasPrimaryYaw;
            MotionCompensationHasDedicatedYaw = MotionCompensationHasDedicatedYaw || extraAxisResult.MotionCompensationHasDedicatedYaw;
            MotionCompensationDedicatedYawUnlimited = MotionCompensationDedicatedYawUnlimited || extraAxisResult.MotionCompensationDedicatedYawUnlimited;
            MotionCompensationFloorYawAxis += extraAxisResult.MotionCompensationFloorYawAxis;
            // The rotation centre is taken from the other result only when it contributes a
            // nonzero floor yaw. If one merge adds yaw 0.5 with centre A and a later one adds 0,
            // centre A stays.
            if (extraAxisResult.MotionCompensationFloorYawAxis != 0)
            MotionCompensationFloorYawAxisRotationCenter = extraAxisResult.MotionCompensationFloorYawAxisRotationCenter;

            MotionCompensationFloorSurgeAxis += extraAxisResult.MotionCompensationFloorSurgeAxis;
            MotionCompensationTopSurgeAxis += extraAxisResult.MotionCompensationTopSurgeAxis;
            MotionCompensationFloorHeaveAxis += extraAxisResult.MotionCompensationFloorHeaveAxis;
            MotionCompensationTopHeaveAxis += extraAxisResult.MotionCompensationTopHeaveAxis;
            MotionCompensationFloorPitchAxis += extraAxisResult.MotionCompensationFloorPitchAxis;
            MotionCompensationTopPitchAxis += extraAxisResult.MotionCompensationTopPitchAxis;
            // The same rule as for yaw applies: a nonzero pitch contribution replaces the stored
            // centre, so the last nonzero contributor wins.
            if (extraAxisResult.MotionCompensationFloorPitchAxis != 0)
                MotionCompensationFloorPitchAxisRotationCenter = extraAxisResult.MotionCompensationFloorPitchAxisRotationCenter;
            if (extraAxisResult.MotionCompensationTopPitchAxis != 0)
                MotionCompensationTopPitchAxisRotationCenter = extraAxisResult.MotionCompensationTopPitchAxisRotationCenter;

            MotionCompensationFloorRollAxis += extraAxisResult.MotionCompensationFloorRollAxis;
            MotionCompensationTopRollAxis += extraAxisResult.MotionCompensationTopRollAxis;
            // The roll centres follow the pitch rule.
            if (extraAxisResult.MotionCompensationFloorRollAxis != 0)
                MotionCompensationFloorRollAxisRotationCenter = extraAxisResult.MotionCompensationFloorRollAxisRotationCenter;
            if (extraAxisResult.MotionCompensationTopRollAxis != 0)
                MotionCompensationTopRollAxisRotationCenter = extraAxisResult.MotionCompensationTopRollAxisRotationCenter;

            MotionCompensationFloorSurgeSecondaryAxis += extraAxisResult.MotionCompensationFloorSurgeSecondaryAxis;
            MotionCompensationTopSurgeSecondaryAxis  += extraAxisResult.MotionCompensationTopSurgeSecondaryAxis;
            MotionCompensationFixedDistanceToFloor += extraAxisResult.MotionCompensationFixedDistanceToFloor;

            MotionCompensationFloorSwayAxis += extraAxisResult.MotionCompensationFloorSwayAxis;
            MotionCompensationTopSwayAxis += extraAxisResult.MotionCompensationTopSwayAxis;

            // The null-to-0 step makes the += below produce a number. For example, null merged
            // with 2 gives 2, while 3 merged with null stays 3 because this block is skipped.
            if (extraAxisResult.MotionCompensationExternalYaw.HasValue)
            {
                MotionCompensationExternalYaw = MotionCompensationExternalYaw ?? 0;
                MotionCompensationExternalYaw += extraAxisResult.MotionCompensationExternalYaw;
            }
            if (extraAxisResult.MotionCompensationExternalPitch.HasValue)
            {
                MotionCompensationExternalPitch = MotionCompensationExternalPitch ?? 0;
                MotionCompensationExternalPitch += extraAxisResult.MotionCompensationExternalPitch;
            }
            if (extraAxisResult.MotionCompensationExternalRoll.HasValue)
            {
                MotionCompensationExternalRoll = MotionCompensationExternalRoll ?? 0;
                MotionCompensationExternalRoll += extraAxisResult.MotionCompensationExternalRoll;
            }
        }

        /// <summary>
        /// Returns a new result that blends the two by linear interpolation: value =
        /// rhs·sourceRatio + lhs·(1−sourceRatio). For lhs 8, rhs 4 and ratio 0.25 this gives 4·0.25
        /// + 8·0.75 = 7. The ratio is not clamped. Only axis positions and unscaled centres are
        /// carried over; every motion compensation field, state and counter of the result keeps its
        /// new-instance default.
        /// </summary>
        public GeometryResult Mix(double sourceRatio, GeometryResult source)
        {
            var sink = new GeometryResult();
            // Takes the union of roles from both sides, with ToList fixing the set before the
            // loop. A role missing on one side counts as 0 there.
            foreach (ActuatorRole role in Axis.Select(i => i.Key).Concat(source.Axis.Select(i => i.Key)).Distinct().ToList())
            {
                var lhs = GetAxisValueOrDefault(role, 0);
                var rhs = source.GetAxisValueOrDefault(role, 0);
                var value = rhs * sourceRatio + lhs * (1 - sourceRatio);
                // Unit, range, crank length and boost flag come from the source's entry when it
                // has one, otherwise from this result.
                var unit = source._Axis.GetValueOrDefault(role, null) ?? _Axis.GetValueOrDefault(role, null);
                // Blended positions of exactly zero get no entry, so readers see the role as
                // absent and receive their default.
                if (value != 0)
                {
                    sink._Axis[role] = new ActuatorPosition() { Position = value, Unit = unit?.Unit ?? 0, Range = unit?.Range ?? 0, CrankLength = unit?.CrankLength ?? 0, CanBeBoosted = unit?.CanBeBoosted ?? false };
                }
            }
            // Unscaled centres use the same interpolation but are stored even when zero.
            foreach (ActuatorRole role in UnscaledAxisCenter.Select(i => i.Key).Concat(source.UnscaledAxisCenter.Select(i => i.Key)).Distinct().ToList())
            {
                var lhs = UnscaledAxisCenter.GetValueOrDefault(role, 0);
                var rhs = source.UnscaledAxisCenter.GetValueOrDefault(role, 0);
                var value = rhs * sourceRatio + lhs * (1 - sourceRatio);
                sink.UnscaledAxisCenter[role] = value;
            }
            return sink;
        }

        /// <summary>
        /// Writes the mean of two roles' positions to the target, then deletes both source roles. A
        /// missing source counts as 0, so source1 = 10 with no source2 gives 5.
        /// </summary>
        internal void AverageAndReplace(ActuatorRole target, ActuatorRole source1, ActuatorRole source2)
        {
            // Metadata comes from source1 if present, otherwise source2, otherwise zero and false.
            var unit = _Axis.GetValueOrDefault(source1, null) ?? _Axis.GetValueOrDefault(source2, null);
            _Axis[target] = new ActuatorPosition()
            {
                Position = ((_Axis.GetValueOrDefault(source1, null)?.Position ?? 0) + (_Axis.GetValueOrDefault(source2, null)?.Position ?? 0)) / 2,
                Unit = unit?.Unit ?? 0,
                Range = unit?.Range ?? 0,
                CrankLength = unit?.CrankLength ?? 0,
                CanBeBoosted = unit?.CanBeBoosted ?? false,
            };
            // Removal runs after the write, so a target equal to source1 or source2 is removed as
            // well.
            _Axis.Remove(source1);
            _Axis.Remove(source2);
        }

        /// <summary>
        /// Returns null when the role has no entry.
        /// </summary>
        internal ActuatorPosition GetAxisDetails(ActuatorRole role)
        {
            return _Axis.GetValueOrDefault(role, null);
        }

        /// <summary>
        /// MemberwiseClone copies the fields shallowly. UnscaledAxisCenter, the RotationCenter
        /// objects, the state lists and the motion states stay shared with the original. Only the
        /// axis dictionary is rebuilt, with each entry replaced by the result of its Clone method.
        /// </summary>
        internal GeometryResult Clone()
        {
            var clone = MemberwiseClone() as GeometryResult;
            clone._Axis = _Axis.ToDictionary(i => i.Key, i => i.Value.Clone());
            return clone;
        }
    }
}
