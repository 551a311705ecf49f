/*
 * Computes a six-axis compensation pose each update and publishes it through a named shared-memory
 * map so another process can read where the seat has moved. Allocate opens the map and pins a raw
 * pointer to it, and Update writes through that pointer. Update reads one filter per axis through
 * Smooth, which scales and smooths the geometry estimate, can limit it like an actuator, and
 * blends in physical-sensor and platform-reported values. The results are composed in a fixed
 * order in a reused MatrixBuilder, and the resulting pose, or an override, is copied field by
 * field into the map. Per-axis filter state lives in three dictionaries. It is dropped whenever an
 * axis or one of its features is switched off, so re-enabling it starts from the current value.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Effects;
using SimHub.Plugins.Motion.Effects.Filters;
using SimHub.Plugins.Motion.Geometry;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using TaltaZa.Extensions;
using static SimHub.Plugins.Motion.MotionCompensation._6DofData.SixDofsMotionCompensation;

namespace SimHub.Plugins.Motion.MotionCompensation._6DofData
{
    public abstract partial class SixDofsMotionCompensation : MotionCompensationBase<MotionCompensationSettingsBase>
    {
        /// <summary>
        /// The constructor replaces this default with its argument.
        /// </summary>
        string MapName = @"Local\motionRigPose";

        private static readonly TimeSpan retryDelay = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Byte size of the mapped region and of the view, taken from the marshalled layout of
        /// SixDofData so one pose fits exactly.
        /// </summary>
        private static readonly int PoseSize = System.Runtime.InteropServices.Marshal.SizeOf<SixDofData>();
        private MemoryMappedFile mmf;
        private MemoryMappedViewAccessor accessor;
        /// <summary>
        /// Raw address of the mapped view. It is only valid while accessor and mmf are open, and it
        /// is set back to null whenever they are disposed.
        /// </summary>
        private unsafe byte* pointer;
        [JsonIgnore]
        public bool IsError;
        /// <summary>
        /// Smoothing state for each axis and source. An entry is removed when that source's
        /// smoothing is 0 or the axis is disabled.
        /// </summary>
        Dictionary<(AxisKind, SensorKind), AccelerationSmoothing> smoothers = new Dictionary<(AxisKind, SensorKind), AccelerationSmoothing>();
        /// <summary>
        /// Actuator-lag limiter for each axis. It is created on demand and removed when lag or the
        /// axis is disabled.
        /// </summary>
        Dictionary<AxisKind, MotionCompensationLimiter> limiters = new Dictionary<AxisKind, MotionCompensationLimiter>();
        private readonly Dictionary<(AxisKind axis, SensorKind source), AngleUnwrapper> angleUnwrappers = new Dictionary<(AxisKind, SensorKind), AngleUnwrapper>();
        /// <summary>
        /// Reused every update and cleared first, so no transform carries over from the previous
        /// frame.
        /// </summary>
        MatrixBuilder mb = new MatrixBuilder();
        /// <summary>
        /// MinValue lets the first Allocate call try at once rather than waiting for retryDelay.
        /// </summary>
        System.DateTime lastAttempt = System.DateTime.MinValue;
        protected SixDofsMotionCompensation(string mapName)
        {
            MapName = mapName;
        }
        /// <summary>
        /// Overloads for axes that have no sensor or platform input. Passing null skips those
        /// blends in the full Smooth.
        /// </summary>
        double Smooth(AxisKind kind, double estimated, FilterItem factor)
        {
            return Smooth(kind, estimated, null, null, factor);
        }
        double Smooth(AxisKind kind, double estimated, double? sensorValue, FilterItem factor)
        {
            return Smooth(kind, estimated, sensorValue, null, factor);
        }
        /// <summary>
        /// C# % keeps the sign of the dividend, so the two corrections bring any finite input into
        /// [-180, 180]. For example, 190 becomes -170 and -190 becomes 170. 540 gives 180 and stays
        /// 180, so both ends of the range can occur.
        /// </summary>
        static double Normalize180(double angle)
        {
            angle %= 360.0;
            if (angle > 180.0) angle -= 360.0;
            if (angle < -180.0) angle += 360.0;
            return angle;
        }
        /// <summary>
        /// Shortest signed turn from one angle to another. From 170 to -170 the raw difference is
        /// -340, which normalizes to +20 rather than -340.
        /// </summary>
        static double DeltaAngle(double from, double to) => Normalize180(to - from);
        /// <summary>
        /// Moves along the shortest arc, so a base of 170 and a target of -170 at factor 0.5 gives
        /// 180, not 0. The result is not normalized here.
        /// </summary>
        static double BlendAngle(double baseAngle, double targetAngle, double factor01)
        {
            double delta = DeltaAngle(baseAngle, targetAngle);
            return baseAngle + delta * factor01;
        }
        /// <summary>
        /// Turns a wrapped angle stream into a continuous one by adding the shortest step between
        /// successive samples. For example, 179 followed by -179 adds 2 and gives 181. It assumes
        /// that successive samples differ by less than 180 degrees.
        /// </summary>
        sealed class AngleUnwrapper
        {
            private bool _initialized;
            private double _lastWrapped;
            public double Continuous { get; private set; }
            public double Update(double wrapped)
            {
                wrapped = Normalize180(wrapped);
                // The first sample seeds the continuous value as is, since there is no previous
                // angle to step from.
                if (!_initialized)
                {
                    _initialized = true;
                    _lastWrapped = wrapped;
                    Continuous = wrapped;
                    return Continuous;
                }
                double delta = DeltaAngle(_lastWrapped, wrapped);
                Continuous += delta;
                _lastWrapped = wrapped;

                return Continuous;
            }
        }
        /// <summary>
        /// One source's value through that source's gain (a percentage) and smoothing (0 passes it
        /// through; higher values weigh the previous output more), each (axis, source) pair with
        /// its own smoother. Yaw comes here already unwrapped, so it is smoothed like any value.
        /// </summary>
        double ProcessValue(AxisKind kind, double value, FilterItem factor, SensorKind source, bool unwrappedYaw)
        {
            double gain, smoothing;
            switch (source)
            {
                case SensorKind.Sensor:
                    gain = factor.PhysicalGain;
                    smoothing = factor.PhysicalSmoothing;
                    break;
                case SensorKind.PlatformReport:
                    gain = factor.PlatformGain;
                    smoothing = factor.PlatformSmoothing;
                    break;
                default:
                    gain = factor.ExpectedGain;
                    smoothing = factor.ExpectedSmoothing;
                    break;
            }
            // Gain is a percentage: a value of 10 with gain 50 gives 5.
            var scaled = value * gain / 100;
            // Dropping the smoother means that, if smoothing is turned back on, it is recreated
            // seeded with the current scaled value instead of a stale one.
            if (smoothing <= 0)
            {
                smoothers.Remove((kind, source));
                return scaled;
            }
            // Smoothing 80 gives alpha 0.2. Smoothing of 99 or more is clamped to 0.01 so the
            // output keeps moving.
            var alpha = Math.Max(0.01, 1 - smoothing / 100);
            return smoothers.GetOrAdd((kind, source), () => new AccelerationSmoothing(scaled)).SmoothAcceleration(alpha, scaled);
        }

        /// <summary>
        /// Each axis and source pair keeps its own unwrapper, so the geometry, sensor and platform
        /// yaw streams are tracked separately.
        /// </summary>
        double UnwrapYaw(AxisKind axis, SensorKind source, double value)
        {
            return angleUnwrappers
                .GetOrAdd((axis, source), () => new AngleUnwrapper())
                .Update(value);
        }
        double Smooth(AxisKind kind, double estimated, double? sensorValue, double? platformValue, FilterItem factor)
        {
            if (factor.IsEnabled)
            {
                // Only the two yaw axes can be unlimited. The flags are set by Update before the
                // yaw axes are smoothed, so the current setting decides.
                bool unwrapYaw =
                    (kind == AxisKind.PrimaryYaw && IsUnlimitedYaw) ||
                    (kind == AxisKind.DedicatedYawAxisFloor && IsUnlimitedDedicatedYaw);
                if (unwrapYaw)
                {
                    estimated = UnwrapYaw(kind, SensorKind.Geometry, estimated);

                    if (sensorValue.HasValue)
                        sensorValue = UnwrapYaw(kind, SensorKind.Sensor, sensorValue.Value);

                    if (platformValue.HasValue)
                        platformValue = UnwrapYaw(kind, SensorKind.PlatformReport, platformValue.Value);
                }
                // The geometry estimate is always the base. Lag limiting applies only to it,
                // before any sensor blending.
                double output = ProcessValue(kind, estimated, factor, SensorKind.Geometry, unwrapYaw);
                if (factor.ActuatorLag.IsEnabled)
                {
                    var limiter = limiters.GetOrAdd(kind, () => new MotionCompensationLimiter());
                    // Limits are copied from settings on every call, so changes take effect on the
                    // next frame without rebuilding the limiter.
                    limiter.MaxAcceleration = factor.ActuatorLag.Acceleration;
                    limiter.MaxSpeed = factor.ActuatorLag.MaxVelocity;
                    output = limiter.Update(output);
                }
                else
                {
                    limiters.Remove(kind);
                }

                // A PhysicalFactor of 25 with output 10 and sensor 20 gives 12.5. For unwrapped
                // yaw the blend takes the shortest arc, so whole turns of difference between the
                // separate continuous streams do not count.
                if (sensorValue != null && factor.EnablePhysicalSensor)
                {
                    double smSensorValue = ProcessValue(kind, sensorValue.Value, factor, SensorKind.Sensor, unwrapYaw);
                    double fac = factor.PhysicalFactor / 100;
                    output = unwrapYaw
                    ? BlendAngle(output, smSensorValue, fac)
                    : output * (1.0 - fac) + smSensorValue * fac;
                }
                // Runs after the sensor blend, so it weighs against the already blended output.
                // With geometry 0, sensor 10, platform 20 and both factors at 50, the steps give 5
                // and then 12.5.
                if (platformValue != null && factor.EnablePlatformSensor)
                {
                    double platformOutput = ProcessValue(kind, platformValue.Value, factor, SensorKind.PlatformReport, unwrapYaw);
                    double fac = factor.PlatformFactor / 100;
                    output = unwrapYaw
                    ? BlendAngle(output, platformOutput, fac)
                    : output * (1.0 - fac) + platformOutput * fac;
                }
                // The unwrapped output can exceed one turn, so it is folded back into [-180, 180]
                // before being written to the pose.
                if (unwrapYaw)
                {
                    output = Normalize180(output);
                }
                return output;
            }
            else
            {
                // A disabled axis clears every piece of its state and contributes 0, so
                // re-enabling starts fresh from the current inputs.
                smoothers.Remove((kind, SensorKind.PlatformReport));
                smoothers.Remove((kind, SensorKind.Geometry));
                smoothers.Remove((kind, SensorKind.Sensor));
                angleUnwrappers.Remove((kind, SensorKind.Geometry));
                angleUnwrappers.Remove((kind, SensorKind.Sensor));
                angleUnwrappers.Remove((kind, SensorKind.PlatformReport));
                limiters.Remove(kind);
            }
            return 0;
        }
        public override unsafe void Update(CompositeGeometryResult conpositeGeometryResult, SixDofsMotionCompensationSettings sixDofsMotionCompensationSettings, SixDofsMotionCompensationSettings secondarySixDofsMotionCompensationSettings, MotionCompensationFilterSettings MotionCompensationFilterSettings, MotionCompensationOverride motionCompensationOverride, SensorValues sensorValues, bool isGoingToZero, bool continousYaw)
        {
            // A null primary settings object is replaced with defaults because SeatToPivotHeightMm
            // is read from it below.
            sixDofsMotionCompensationSettings = sixDofsMotionCompensationSettings ?? new SixDofsMotionCompensationSettings();
            if (isGoingToZero)
            {
                // While going to zero, a freshly constructed SensorValues is used in place of the
                // incoming readings.
                sensorValues = new SensorValues();
            }
            IsUnlimitedYaw = continousYaw;
            var cfg = MotionCompensationFilterSettings;
            // Nothing is computed while the map is closed, so filter state neither advances nor
            // resets then.
            if (mmf != null)
            {
                GeometryResult primaryResult = conpositeGeometryResult.PrimaryGeometryResult;
                SixDofData* p = (SixDofData*)pointer;
                var primaryMotionState = primaryResult.MotionState;
                IsUnlimitedDedicatedYaw = primaryResult.MotionCompensationDedicatedYawUnlimited;
                var secondaryMotionState = conpositeGeometryResult.SecondaryGeometryResult.MotionState;
                GeometryResult secondaryResult = conpositeGeometryResult.SecondaryGeometryResult;
                // Every following Translate and Rotate call adds to the builder's accumulated
                // transform, so the order of these calls is part of the result. Floor-mounted
                // dedicated axes come first, then the primary platform, then top-mounted axes,
                // then the secondary platform.
                mb.Clear();

                var heave = Smooth(AxisKind.DedicatedHeaveAxisFloor, primaryResult.MotionCompensationFloorHeaveAxis, cfg.DedicatedHeave);
                mb.TranslateSeatMotion(0, 0, heave);
                var surge = Smooth(AxisKind.DedicatedSurgeAxisFloor, primaryResult.MotionCompensationFloorSurgeAxis, cfg.DedicatedSurge);
                mb.TranslateSeatMotion(0, surge, 0);
                var surgeSecondary = Smooth(AxisKind.DedicatedSurgeSecondaryAxisFloor, primaryResult.MotionCompensationFloorSurgeSecondaryAxis, cfg.DedicatedSurgeSecondary);
                mb.TranslateSeatMotion(0, surgeSecondary, 0);
                var sway = Smooth(AxisKind.DedicatedSwayAxisFloor, primaryResult.MotionCompensationFloorSwayAxis, cfg.DedicatedSway);
                mb.TranslateSeatMotion(sway, 0, 0);
                var pitch = Smooth(AxisKind.DedicatedPitchAxisFloor, primaryResult.MotionCompensationFloorPitchAxis, sensorValues.Pitch, cfg.DedicatedPitch);
                var roll = Smooth(AxisKind.DedicatedRollAxisFloor, primaryResult.MotionCompensationFloorRollAxis, sensorValues.Roll, cfg.DedicatedRoll);
                // Pitch is negated on each pitch rotation in this method, while roll is passed as
                // is.
                mb.RotateLocalOverPitch(CreateDedicatedAxisCor(mb, primaryResult.MotionCompensationFloorPitchAxisRotationCenter), -pitch);
                mb.RotateLocalOverRoll(CreateDedicatedAxisCor(mb, primaryResult.MotionCompensationFloorRollAxisRotationCenter), roll);
                var yaw = Smooth(AxisKind.DedicatedYawAxisFloor, primaryResult.MotionCompensationFloorYawAxis, cfg.DedicatedYaw);
                mb.RotateLocalOverYaw(CreateDedicatedAxisCor(mb, primaryResult.MotionCompensationFloorYawAxisRotationCenter), yaw);
                var tlsway = Smooth(AxisKind.TLSway, primaryResult.MotionCompensationTLSway, cfg.DualTLSway);
                mb.TranslateSeatMotion(tlsway, 0, 0);
                // When there is no TL yaw, Smooth is skipped, so that axis's filter state is left
                // as it was and the rotation uses 0.
                var tlyaw = primaryResult.MotionCompensationHasTLYaw ? Smooth(AxisKind.TLYaw, -primaryResult.MotionCompensationTLYaw, sensorValues.Yaw, cfg.TL) : 0;
                mb.RotateLocalOverYaw(mb.CreateOptionnalCor(MotionCompensationFilterSettings.EnableTLCor, 0, primaryResult.MotionCompensationYawDistanceToPivot, 0), tlyaw);

                // Yaw-generated surge and sway share cfg.Yaw with primary yaw, but each has its
                // own AxisKind and so its own smoothing state.
                var yawSurge = primaryResult.MotionCompensationHasPrimaryYaw ? Smooth(AxisKind.YawGeneratedSurge, primaryResult.MotionCompensationYawGeneratedSurge, cfg.Yaw) : 0;
                mb.TranslateSeatMotion(0, yawSurge, 0);
                var yawSSway = primaryResult.MotionCompensationHasPrimaryYaw ? Smooth(AxisKind.YawGeneratedSway, primaryResult.MotionCompensationYawGeneratedSway, cfg.Yaw) : 0;
                mb.TranslateSeatMotion(yawSSway, 0, 0);
                var yawMM = primaryResult.MotionCompensationHasPrimaryYaw ? Smooth(AxisKind.PrimaryYaw, primaryMotionState.YawDegrees, sensorValues.Yaw, primaryResult.MotionCompensationExternalYaw, cfg.Yaw) : 0;
                mb.RotateLocalOverYaw(mb.CreateOptionnalCor(MotionCompensationFilterSettings.EnablePrimaryPlatformCor, primaryResult.MotionCompensationYawRotationCenter.Sway, primaryResult.MotionCompensationYawRotationCenter.Surge, 0), yawMM);


                pitch = Smooth(AxisKind.Pitch, primaryMotionState.PitchDegrees, sensorValues.Pitch, primaryResult.MotionCompensationExternalPitch, cfg.Pitch);
                roll = Smooth(AxisKind.Roll, primaryMotionState.RollDegrees, sensorValues.Roll, primaryResult.MotionCompensationExternalRoll, cfg.Roll);

                // The rotation centre's height is -(SeatToPivotHeightMm + RotationCenter.Heave).
                // For example, 300 and 50 give -350.
                mb.RotateLocalOverRollThenPitch(mb.CreateOptionnalCor(MotionCompensationFilterSettings.EnablePrimaryPlatformCor, primaryResult.MotionCompensationRotationCenter.Sway, primaryResult.MotionCompensationRotationCenter.Surge, -(sixDofsMotionCompensationSettings.SeatToPivotHeightMm + primaryResult.MotionCompensationRotationCenter.Heave)), roll, -pitch);

                // Top-mounted dedicated axes reuse the floor axes' filter settings but have
                // separate AxisKind entries, so their smoothing state is independent.
                surge = Smooth(AxisKind.DedicatedSurgeAxisTop, primaryResult.MotionCompensationTopSurgeAxis, cfg.DedicatedSurge);
                mb.TranslateSeatMotion(0, surge, 0);
                heave = Smooth(AxisKind.DedicatedHeaveAxisTop, primaryResult.MotionCompensationTopHeaveAxis, cfg.DedicatedHeave);
                mb.TranslateSeatMotion(0, 0, heave);
                surgeSecondary = Smooth(AxisKind.DedicatedSurgeSecondaryAxisTop, primaryResult.MotionCompensationTopSurgeSecondaryAxis, cfg.DedicatedSurgeSecondary);
                mb.TranslateSeatMotion(0, surgeSecondary, 0);
                sway = Smooth(AxisKind.DedicatedSwayAxisTop, primaryResult.MotionCompensationTopSwayAxis, cfg.DedicatedSway);
                mb.TranslateSeatMotion(sway, 0, 0);
                pitch = Smooth(AxisKind.DedicatedPitchAxisTop, primaryResult.MotionCompensationTopPitchAxis, sensorValues.Pitch, cfg.DedicatedPitch);
                roll = Smooth(AxisKind.DedicatedRollAxisTop, primaryResult.MotionCompensationTopRollAxis, sensorValues.Roll, cfg.DedicatedRoll);
                mb.RotateLocalOverPitch(CreateDedicatedAxisCor(mb, primaryResult.MotionCompensationTopPitchAxisRotationCenter), -pitch);
                mb.RotateLocalOverRoll(CreateDedicatedAxisCor(mb, primaryResult.MotionCompensationTopRollAxisRotationCenter), roll);

                sway = Smooth(AxisKind.PrimarySway, primaryResult.MotionState.SwayMm, cfg.Sway);
                var surge_ = Smooth(AxisKind.PrimarySurge, primaryResult.MotionState.SurgeMm, cfg.Surge);
                var heave_ = Smooth(AxisKind.PrimaryHeave, primaryResult.MotionState.HeaveMm, cfg.Heave);
                mb.TranslateSeatMotion(sway, surge_, heave_);

                pitch = Smooth(AxisKind.SecondaryPitch, secondaryMotionState.PitchDegrees, cfg.SecondaryPitch);
                roll = Smooth(AxisKind.SecondaryRoll, secondaryMotionState.RollDegrees, cfg.SecondaryRoll);

                // The secondary rotation centre uses 0 for sway and takes its height from the
                // secondary settings object, which, unlike the primary one, is not given defaults
                // when null.
                mb.RotateLocalOverRollThenPitch(mb.CreateOptionnalCor(MotionCompensationFilterSettings.EnablePrimaryPlatformCor, 0, secondaryResult.MotionCompensationRotationCenter.Surge, -(secondarySixDofsMotionCompensationSettings.SeatToPivotHeightMm + secondaryResult.MotionCompensationRotationCenter.Heave)), roll, -pitch);

                var pose = mb.ToSixDofData();

                // The override replaces the whole computed pose. Smoothing above has already run,
                // so filter state keeps tracking the real motion while the override is active.
                if (motionCompensationOverride.OverrideMc)
                {
                    pose = motionCompensationOverride.GetOverride();

                }
                // The fields are written one at a time into shared memory, so a reader may see a
                // pose that is partly from this frame and partly from the previous one.
                p->sway = pose.sway;
                p->surge = pose.surge;
                p->heave = pose.heave;
                p->yaw = pose.yaw;
                p->roll = pose.roll;
                p->pitch = pose.pitch;
            }
        }
        private bool isUnlimitedYaw;
        public bool IsUnlimitedYaw
        {
            get
            {
                return isUnlimitedYaw;
            }
            private set
            {
                // Update assigns this every frame. The equality check means a change notification
                // is raised only when the value actually changes.
                if (isUnlimitedYaw == value)
                    return;
                isUnlimitedYaw = value;
                OnPropertyChanged("IsUnlimitedYaw");
            }
        }
        private bool isUnlimitedDedicatedYaw;
        public bool IsUnlimitedDedicatedYaw
        {
            get
            {
                return isUnlimitedDedicatedYaw;
            }
            private set
            {
                if (isUnlimitedDedicatedYaw == value)
                    return;
                isUnlimitedDedicatedYaw = value;
                OnPropertyChanged("IsUnlimitedDedicatedYaw");
            }
        }
        private static DVector3 CreateDedicatedAxisCor(MatrixBuilder mb, RotationCenter rotationCenter)
        {
            return mb.CreateCor(rotationCenter.Sway, rotationCenter.Surge, rotationCenter.Heave);
        }

        /// <summary>
        /// Keeps the map open while the compensation and global activation are both on, and closes
        /// it otherwise. Update writes only while it is open.
        /// </summary>
        public override unsafe void Allocate(bool globalActivation)
        {
            if (Settings.IsEnabled && globalActivation)
            {
                try
                {
                    if (mmf == null)
                    {
                        // Attempts are spaced at least retryDelay apart. The time is stored before
                        // trying, so a failed attempt also waits 5 seconds before the next one.
                        if (System.DateTime.UtcNow - lastAttempt > retryDelay)
                        {
                            lastAttempt = System.DateTime.UtcNow;
                            mmf = MemoryMappedFile.CreateOrOpen(
                                MapName, PoseSize,
                                MemoryMappedFileAccess.ReadWrite);
                            // The view covers exactly one pose from offset 0. The pointer acquired
                            // on it is what Update casts to SixDofData.
                            accessor = mmf.CreateViewAccessor(0, PoseSize, MemoryMappedFileAccess.Write);
                            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
                        }
                    }
                }
                catch
                {
                    // Any failure tears everything down, so mmf stays null and the next retry
                    // starts from nothing.
                    pointer = null;
                    accessor?.Dispose();
                    mmf?.Dispose();
                    accessor = null;
                    mmf = null;
                }
            }
            else
            {
                if (mmf != null)
                {
                    // The pose is zeroed before the map is released, so a reader that keeps the
                    // map open sees a neutral pose rather than the last one.
                    SixDofData* p = (SixDofData*)pointer;
                    p->sway = 0;
                    p->surge = 0;
                    p->heave = 0;
                    p->yaw = 0;
                    p->roll = 0;
                    p->pitch = 0;
                }
                pointer = null;
                accessor?.Dispose();
                mmf?.Dispose();
                accessor = null;
                mmf = null;
            }
        }

        /// <summary>
        /// Each value names a separate filter state slot. It is used as the key for limiters and,
        /// together with SensorKind, for smoothers and unwrappers.
        /// </summary>
        public enum AxisKind
        {
            TLYaw,
            TLSway,
            Pitch,
            Roll,
            DedicatedSurgeAxisTop,
            DedicatedSurgeAxisFloor,
            DedicatedSurgeSecondaryAxisTop,
            DedicatedSurgeSecondaryAxisFloor,
            PrimaryHeave,
            PrimaryYaw,
            PrimarySway,
            PrimarySurge,
            DedicatedSwayAxisTop,
            DedicatedSwayAxisFloor,
            SecondaryPitch,
            SecondaryRoll,
            YawGeneratedSurge,
            YawGeneratedSway,
            DedicatedHeaveAxisTop,
            DedicatedHeaveAxisFloor,
            DedicatedPitchAxisTop,
            DedicatedPitchAxisFloor,
            DedicatedRollAxisTop,
            DedicatedRollAxisFloor,
            DedicatedYawAxisFloor,
        }
        /// <summary>
        /// Geometry is the estimate passed to Smooth, Sensor is a value from SensorValues, and
        /// PlatformReport is one of the primary result's MotionCompensationExternal values.
        /// </summary>
        public enum SensorKind
        {
            Geometry,
            Sensor,
            PlatformReport
        }

    }
}
