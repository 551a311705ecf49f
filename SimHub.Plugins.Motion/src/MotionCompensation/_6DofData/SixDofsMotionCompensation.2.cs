/*
 * Computes a six-axis seat correction each frame and publishes it as a pose in a named
 * shared-memory block. Allocate creates or opens the mapping, retrying at most every five seconds,
 * and pins a raw pointer to it. Update does work only while that mapping exists. It sends each
 * axis value through Smooth, which keeps per-axis and per-source smoothers, actuator limiters and
 * yaw unwrappers in dictionaries and blends optional sensor and platform readings into the
 * geometric estimate. MatrixBuilder accumulates the results in a fixed order of translations and
 * rotations, and the resulting pose, or an override, is written into the shared block. When
 * deactivated, Allocate zeroes the pose and releases the mapping.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Windows.Media;
using Newtonsoft.Json;
using TaltaZa.Extensions;
using TaltaZa.UI;

namespace SimHub.Plugins.Motion.MotionCompensation._6DofData
{

    public abstract partial class SixDofsMotionCompensation : MotionCompensationBase<MotionCompensationSettingsBase> 
    {
        /// <summary>
        /// Turns angles that wrap at ±180 into a running continuous angle by adding the shortest
        /// signed step between successive samples; for example, samples 170 then -170 give a step
        /// of 20, so Continuous goes from 170 to 190 instead of jumping.
        /// </summary>
        private sealed class AngleUnwrapper
        {
            /// <summary>
            /// False until the first sample, which seeds both the last wrapped value and Continuous
            /// because there is no earlier sample to take a step from.
            /// </summary>
            private bool _initialized;
            private double _lastWrapped;
            /// <summary>
            /// Unbounded: after several full turns it grows past ±360.
            /// </summary>
            public double Continuous { get; private set; }

            public double Update(double wrapped)
            {
                // Inputs are normalized first, so 350 is treated as -10 and the step is measured
                // between normalized values.
                wrapped = Normalize180(wrapped);

                if (!_initialized)
                {
                    _initialized = true;
                    _lastWrapped = wrapped;
                    Continuous = wrapped;
                    return Continuous;
                }

                // Takes the shortest arc, so any real change of more than 180 degrees between two
                // samples is counted as a turn the other way.
                var delta = DeltaAngle(_lastWrapped, wrapped);
                Continuous += delta;
                _lastWrapped = wrapped;
                return Continuous;
            }
        }

        /// <summary>
        /// The mapping, its view accessor and the pointer are created and released together in
        /// Allocate; Update tests only mmf before it dereferences pointer.
        /// </summary>
        private MemoryMappedFile mmf;
        private MemoryMappedViewAccessor accessor;
        /// <summary>
        /// Acquired from the accessor's safe handle, and reset to null whenever the mapping is
        /// released.
        /// </summary>
        unsafe private byte* pointer;
        /// <summary>
        /// Replaced by the constructor argument.
        /// </summary>
        private string MapName = @"Local\motionRigPose";


        /// <summary>
        /// Minimum time between two attempts to create the mapping, so a failing CreateOrOpen is
        /// not retried on every call.
        /// </summary>
        private static readonly TimeSpan retryDelay = TimeSpan.FromSeconds(5);
        [JsonIgnore]
        public bool IsError = false;
         
        /// <summary>
        /// MinValue lets the first Allocate call try at once.
        /// </summary>
        DateTime lastAttempt = DateTime.MinValue;

        bool isUnlimitedYaw = false;
        /// <summary>
        /// The marshalled size of SixDofData sets both the mapping capacity and the view length, so
        /// exactly one pose fits.
        /// </summary>
        private static readonly int PoseSize = Marshal.SizeOf<SixDofData>();

        /// <summary>
        /// Keys the per-axis filter state; top and floor variants of an axis are separate keys, so
        /// each keeps its own history.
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
        }
        /// <summary>
        /// Marks where a value came from, so each source of the same axis gets its own smoother and
        /// unwrapper.
        /// </summary>
        public enum SensorKind
        {
            Geometry,
            Sensor,
            PlatformReport,
        }
        /// <summary>
        /// Removed per axis when that axis's filter is disabled, so re-enabling starts without the
        /// old history.
        /// </summary>
        Dictionary<(AxisKind kind,SensorKind Source), SimHub.Plugins.Motion.Effects.Filters.AccelerationSmoothing> smoothers = new Dictionary<(AxisKind kind, SensorKind Source), SimHub.Plugins.Motion.Effects.Filters.AccelerationSmoothing>();

        /// <summary>
        /// Created lazily per axis while actuator lag is enabled, and dropped as soon as it is
        /// turned off.
        /// </summary>
        Dictionary<AxisKind, MotionCompensationLimiter> limiters = new Dictionary<AxisKind, MotionCompensationLimiter>();


        private readonly Dictionary<(AxisKind Axis, SensorKind Source), AngleUnwrapper> angleUnwrappers = new();

        /// <summary>
        /// Reused across frames and cleared at the start of each Update, so transforms never carry
        /// over between frames.
        /// </summary>
        private MatrixBuilder mb = new MatrixBuilder();
        protected SixDofsMotionCompensation(string mapName)
        {
            this.MapName = mapName;
        }

        // 1) axis-only overload (no external, no sensor)
        private double Smooth(AxisKind kind, double estimated, FilterItem factor)
            // forwards to the full one
            => Smooth(kind, estimated, null, null, factor);

        // 2) axis + sensor-only overload (no external)
        private double Smooth(AxisKind kind, double estimated, double? sensorValue, FilterItem factor)
            // forwards to the full one
            => Smooth(kind, estimated, sensorValue, null,  factor);
      
        /// <summary>
        /// C# % keeps the sign of the dividend, so 370 gives 10, -190 gives 170 and 540 gives 180;
        /// results fall in [-180, 180], with both ends kept as they are.
        /// </summary>
        private static double Normalize180(double angle)
        {
            angle %= 360;
            if (angle > 180) angle -= 360;
            if (angle < -180) angle += 360;
            return angle;
        }

        /// <summary>
        /// Signed shortest turn from one angle to another; from 170 to -170 gives
        /// Normalize180(-340) = 20.
        /// </summary>
        private static double DeltaAngle(double from, double to)
        {
            return Normalize180(to - from);
        }

        /// <summary>
        /// Interpolates along the shortest arc: base 170, target -170 and factor 0.5 give 170 + 20
        /// × 0.5 = 180, where a linear blend would give 0, the opposite direction.
        /// </summary>
        private static double BlendAngle(double baseAngle, double targetAngle, double factor01)
        {
            var delta = DeltaAngle(baseAngle, targetAngle);
            return baseAngle + delta * factor01;
        }
        /// <summary>
        /// Keeps one unwrapper per axis and source, created on first use, so each signal is made
        /// continuous against its own history.
        /// </summary>
        private double UnwrapYaw(AxisKind axis, SensorKind source, double value)
        {
            var unwrapper = angleUnwrappers.GetOrAdd((axis, source), () => new AngleUnwrapper());
            return unwrapper.Update(value);
        }
        /// <summary>
        /// Full pipeline. It optionally unwraps yaw, runs the geometric value through ProcessValue
        /// and the actuator limiter, then mixes in the sensor and platform values by their
        /// percentage weights. A disabled filter clears all state for the axis and yields 0. The
        /// shorter overloads pass null for the missing sources, which skips those branches.
        /// </summary>
        private double Smooth(AxisKind kind, double estimated, double? sensorValue, double? platformValue, FilterItem factor)
        {
            if (factor.IsEnabled)
            {
                // Only PrimaryYaw ever uses continuous angles; TLYaw and the other axes always
                // take the plain path.
                bool unlimitedYaw = kind == AxisKind.PrimaryYaw && IsUnlimitedYaw;

                // 🔵 IMPORTANT:
                // Quand unlimited Yaw est actif :
                // - unwrap AVANT smoothers / limiter / blend
                // - tout le pipeline travaille en angle continu
                if (unlimitedYaw)
                {
                    // Each source is unwrapped under its own key, so the smoothers and the limiter
                    // never see the jump from 180 to -180 as a 360-degree step.
                    estimated = UnwrapYaw(kind, SensorKind.Geometry, estimated);

                    if (sensorValue.HasValue)
                        sensorValue = UnwrapYaw(kind, SensorKind.Sensor, sensorValue.Value);

                    if (platformValue.HasValue)
                        platformValue = UnwrapYaw(kind, SensorKind.PlatformReport, platformValue.Value);
                }

                // -------- GEOMETRY precomputed ----------
                double precomputedGeometry = ProcessValue(
                    kind,
                    estimated,
                    factor,
                    SensorKind.Geometry,
                    unlimitedYaw);

                // -------- GEOMETRY actuator limiter ----------
                if (factor.ActuatorLag.IsEnabled)
                {
                    // The limiter acts only on the geometric branch, before any blending with the
                    // sensor or platform values.
                    MotionCompensationLimiter limiter =
                        limiters.GetOrAdd(kind, () => new MotionCompensationLimiter());

                    // The limits are copied on every call, so setting changes take effect on the
                    // next frame without rebuilding the limiter.
                    limiter.MaxAcceleration = factor.ActuatorLag.Acceleration;
                    limiter.MaxSpeed = factor.ActuatorLag.MaxVelocity;

                    precomputedGeometry = limiter.Update(precomputedGeometry);
                }
                else
                {
                    // Dropping the limiter means re-enabling starts from a new limiter with no
                    // stored motion.
                    limiters.Remove(kind);
                }

                // -------- SENSOR branch ----------
                if (sensorValue.HasValue && factor.EnablePhysicalSensor)
                {
                    double precomputedSensor = ProcessValue(
                        kind,
                        sensorValue.Value,
                        factor,
                        SensorKind.Sensor,
                        unlimitedYaw);

                    // The percentage becomes a weight: PhysicalFactor 25 gives 0.25, so the result
                    // is 0.75 × geometry + 0.25 × sensor. For unlimited yaw the same weight is
                    // applied along the shortest arc instead.
                    double w1 = factor.PhysicalFactor / 100.0;
                    //for yaw it's necessary to respect the reactions as expected imho
                    if(unlimitedYaw)
                        precomputedGeometry = BlendAngle(precomputedGeometry, precomputedSensor, w1);
                    else
                        precomputedGeometry = precomputedGeometry * (1 - w1) + precomputedSensor * w1;
                }

                // -------- PLATFORM branch ----------
                if (platformValue.HasValue && factor.EnablePlatformSensor)
                {
                    double precomputedExternal = ProcessValue(
                        kind,
                        platformValue.Value,
                        factor,
                        SensorKind.PlatformReport,
                        unlimitedYaw);

                    // Applied after the sensor blend, so with both sources on, the platform weight
                    // mixes into the already blended value.
                    double w2 = factor.PlatformFactor / 100.0;
                    if(unlimitedYaw)
                        precomputedGeometry = BlendAngle(precomputedGeometry, precomputedExternal, w2);
                    else
                        precomputedGeometry = precomputedGeometry * (1 - w2) + precomputedExternal * w2;
                }
                if (unlimitedYaw)
                {
                    // Brings the continuous result back into ±180 for output, so 190 becomes -170,
                    // while the unwrappers keep their continuous state for the next frame.
                    precomputedGeometry = Normalize180(precomputedGeometry);
                }
                return precomputedGeometry;
            }

            // Disabled -> clear smoothers
            smoothers.Remove((kind, SensorKind.PlatformReport));
            // Disabling one axis clears its smoothers for every source.
            smoothers.Remove((kind, SensorKind.Geometry));
            smoothers.Remove((kind, SensorKind.Sensor));

            // Resets the unwrappers, so the next enabled frame seeds Continuous from the raw angle
            // again.
            angleUnwrappers.Remove((kind, SensorKind.Geometry));
            angleUnwrappers.Remove((kind, SensorKind.Sensor));
            angleUnwrappers.Remove((kind, SensorKind.PlatformReport));

            limiters.Remove(kind);
            // A disabled axis contributes no motion to the matrix.
            return 0;
        }

        /// <summary>
        /// Runs one frame. Each axis is smoothed, then applied to the matrix builder in a fixed
        /// sequence: floor dedicated axes, traction-loss sway and yaw, yaw-generated surge and
        /// sway, primary yaw, then roll and pitch, top dedicated axes, primary translations and
        /// secondary roll and pitch. The result is written into the shared pose.
        /// </summary>
        public override unsafe void Update(Geometry.CompositeGeometryResult conpositeGeometryResult, SixDofsMotionCompensationSettings sixDofsMotionCompensationSettings, SixDofsMotionCompensationSettings secondarySixDofsMotionCompensationSettings, MotionCompensationFilterSettings MotionCompensationFilterSettings, MotionCompensationOverride motionCompensationOverride, SensorValues sensorValues,bool isGoingToZero, bool continousYaw)
        {
            // A null primary settings object is replaced with defaults before its pivot height is
            // read.
            sixDofsMotionCompensationSettings = sixDofsMotionCompensationSettings ?? new SixDofsMotionCompensationSettings();
            // While going to zero, a fresh SensorValues replaces the live sensor readings.
            if (isGoingToZero)
                sensorValues = new SensorValues();
            // Set before any Smooth call, because Smooth reads it to decide whether primary yaw is
            // unwrapped.
            this.IsUnlimitedYaw = continousYaw;
           
            var mcs = MotionCompensationFilterSettings;

            // Without a mapping nothing runs, including the smoothers, so the filter state does
            // not advance.
            if (mmf != null)
            {
                var result = conpositeGeometryResult.PrimaryGeometryResult;
                _6DofData.SixDofData* pose = (_6DofData.SixDofData*)pointer;
                var motionState = result.MotionState;
                var secondaryMotionState = conpositeGeometryResult.SecondaryGeometryResult.MotionState;
                var secondaryResult = conpositeGeometryResult.SecondaryGeometryResult;

                // The builder accumulates transforms, so it has to start empty each frame.
                mb.Clear();//We clear back the matrix value

                #region FLOOR Dedicated Axii

                // Floor dedicated axes are applied first, before any rotation of the platform.
                double dedicatedHeaveAxisFloor = Smooth(AxisKind.DedicatedHeaveAxisFloor, result.MotionCompensationFloorHeaveAxis, mcs.DedicatedHeave);
                mb.TranslateSeatMotion(0, 0, dedicatedHeaveAxisFloor);

                double floorSurge = Smooth(AxisKind.DedicatedSurgeAxisFloor, result.MotionCompensationFloorSurgeAxis, mcs.DedicatedSurge);
                mb.TranslateSeatMotion(0, floorSurge, 0);


                double floorSurgeSecondary = Smooth(AxisKind.DedicatedSurgeSecondaryAxisFloor, result.MotionCompensationFloorSurgeSecondaryAxis, mcs.DedicatedSurgeSecondary);
                mb.TranslateSeatMotion(0, floorSurgeSecondary, 0);

                double dedicatedSwayAxisFloor = Smooth(AxisKind.DedicatedSwayAxisFloor, result.MotionCompensationFloorSwayAxis, mcs.DedicatedSway);
                mb.TranslateSeatMotion(dedicatedSwayAxisFloor, 0, 0);

                #endregion
                #region Pre-Correction
                double dedicatedTLAxis = Smooth(AxisKind.TLSway, result.MotionCompensationTLSway, mcs.DualTLSway);
                mb.TranslateSeatMotion(dedicatedTLAxis, 0, 0);

                // The TL yaw is negated before smoothing; when the rig has no TL yaw, Smooth is
                // not called, so that axis's filters keep their last state.
                double tlYawAngle = result.MotionCompensationHasTLYaw ? Smooth(AxisKind.TLYaw, -result.MotionCompensationTLYaw, sensorValues.Yaw, mcs.TL) : 0;
                mb.RotateLocalOverYaw(mb.CreateOptionnalCor(MotionCompensationFilterSettings.EnableTLCor, 0, result.MotionCompensationYawDistanceToPivot, 0), tlYawAngle);

                // Yaw-generated surge and sway reuse the Yaw filter settings but pass no sensor
                // value, so they are never blended.
                double yawSurge = result.MotionCompensationHasPrimaryYaw ? Smooth(AxisKind.YawGeneratedSurge, result.MotionCompensationYawGeneratedSurge, null, mcs.Yaw) : 0;
                mb.TranslateSeatMotion(0, yawSurge, 0);

                double yawSway = result.MotionCompensationHasPrimaryYaw ? Smooth(AxisKind.YawGeneratedSway, result.MotionCompensationYawGeneratedSway, null, mcs.Yaw) : 0;
                mb.TranslateSeatMotion(yawSway, 0, 0);

                // Primary yaw is the only call that can use the unwrapping path, and it receives
                // both a sensor and an external yaw.
                double yawAngle = result.MotionCompensationHasPrimaryYaw ? Smooth(AxisKind.PrimaryYaw, motionState.YawDegrees, sensorValues.Yaw, result.MotionCompensationExternalYaw, mcs.Yaw) : 0;
                mb.RotateLocalOverYaw(mb.CreateOptionnalCor(MotionCompensationFilterSettings.EnablePrimaryPlatformCor, result.MotionCompensationYawRotationCenter.Sway, result.MotionCompensationYawRotationCenter.Surge, 0), yawAngle);

                double pitch = Smooth(AxisKind.Pitch, motionState.PitchDegrees, sensorValues.Pitch, result.MotionCompensationExternalPitch, mcs.Pitch);
                double roll = Smooth(AxisKind.Roll, motionState.RollDegrees, sensorValues.Roll, result.MotionCompensationExternalRoll, mcs.Roll);
                // Pitch is negated, and the rotation center's heave is offset by the negative sum
                // of the seat-to-pivot height and the center's own heave.
                mb.RotateLocalOverRollThenPitch(mb.CreateOptionnalCor(MotionCompensationFilterSettings.EnablePrimaryPlatformCor, result.MotionCompensationRotationCenter.Sway, result.MotionCompensationRotationCenter.Surge, -(sixDofsMotionCompensationSettings.SeatToPivotHeightMm + result.MotionCompensationRotationCenter.Heave)), roll, -pitch);
                #endregion
                #region Top dedicated axii

                // Top dedicated axes are applied after the platform rotations.
                double topSurge = Smooth(AxisKind.DedicatedSurgeAxisTop, result.MotionCompensationTopSurgeAxis, mcs.DedicatedSurge);
                mb.TranslateSeatMotion(0, topSurge, 0);

                double dedicatedHeaveAxisTop = Smooth(AxisKind.DedicatedHeaveAxisTop, result.MotionCompensationTopHeaveAxis, mcs.DedicatedHeave);
                mb.TranslateSeatMotion(0, 0, dedicatedHeaveAxisTop);

                double topSurgeSecondary = Smooth(AxisKind.DedicatedSurgeSecondaryAxisTop, result.MotionCompensationTopSurgeSecondaryAxis, mcs.DedicatedSurgeSecondary);
                mb.TranslateSeatMotion(0, topSurgeSecondary, 0);

                double dedicatedSwayAxisTop = Smooth(AxisKind.DedicatedSwayAxisTop, result.MotionCompensationTopSwayAxis, mcs.DedicatedSway);
                mb.TranslateSeatMotion(dedicatedSwayAxisTop, 0, 0);
                #endregion

                #region primary plane movements

                // All three primary translations are smoothed separately, then applied in one
                // call.
                double primarySway = Smooth(AxisKind.PrimarySway, result.MotionState.SwayMm, mcs.Sway);
                double primarySurge = Smooth(AxisKind.PrimarySurge, result.MotionState.SurgeMm, mcs.Surge);
                double primaryHeave = Smooth(AxisKind.PrimaryHeave, result.MotionState.HeaveMm, mcs.Heave);
                mb.TranslateSeatMotion(primarySway, primarySurge, primaryHeave);
                #endregion

                #region secondary plane movements

                double secondaryPitch = Smooth(AxisKind.SecondaryPitch, secondaryMotionState.PitchDegrees, mcs.SecondaryPitch);
                double secondaryRoll = Smooth(AxisKind.SecondaryRoll, secondaryMotionState.RollDegrees, mcs.SecondaryRoll);
                // Secondary roll and pitch use the secondary settings' pivot height and set the
                // center's sway to 0.
                mb.RotateLocalOverRollThenPitch(mb.CreateOptionnalCor(MotionCompensationFilterSettings.EnablePrimaryPlatformCor, 0, secondaryResult.MotionCompensationRotationCenter.Surge, -(secondarySixDofsMotionCompensationSettings.SeatToPivotHeightMm + secondaryResult.MotionCompensationRotationCenter.Heave)), secondaryRoll, -secondaryPitch);
                #endregion

                
                // An active override replaces the whole computed pose, not single axes.
                var mc6DofData = mb.ToSixDofData();
                if (motionCompensationOverride.OverrideMc)
                    mc6DofData = motionCompensationOverride.GetOverride();
                // Écriture dans la MMF
                pose->sway = mc6DofData.sway;
                // Each field is copied straight into the shared memory through the pinned pointer.
                pose->surge = mc6DofData.surge;
                pose->heave = mc6DofData.heave;

                // rotations (dans l’ordre : yaw, roll, pitch)
                pose->yaw = mc6DofData.yaw;
                pose->roll = mc6DofData.roll;
                pose->pitch = mc6DofData.pitch;
            }

        }

        /// <summary>
        /// Raises a change notification only when the value actually changes, even though Update
        /// sets it on every frame.
        /// </summary>
        public bool IsUnlimitedYaw { get => isUnlimitedYaw; private set {
                if (isUnlimitedYaw == value) return;
                isUnlimitedYaw = value;
                OnPropertyChanged(PropertyChangedArgs.IsUnlimitedYaw);
            } }

        /// <summary>
        /// Manages the shared-memory lifetime: it creates the mapping while the plugin and global
        /// activation are both on, and otherwise zeroes the pose and releases everything.
        /// </summary>
        public override unsafe void Allocate(bool globalActivation)
        {
            if (Settings.IsEnabled && globalActivation)
            {
                try
                {
                    // Once a mapping exists this does nothing; without one, a new attempt is made
                    // only after retryDelay has passed since the last attempt.
                    if (mmf == null && DateTime.UtcNow - lastAttempt > retryDelay)
                    {
                        // Stamped before the attempt, so a failure also waits the full delay
                        // before the next try.
                        lastAttempt = DateTime.UtcNow;
                        // The view is write-only, so this side only publishes the pose and never
                        // reads it back.
                        mmf = MemoryMappedFile.CreateOrOpen(MapName, PoseSize, MemoryMappedFileAccess.ReadWrite);
                        accessor = mmf.CreateViewAccessor(0, PoseSize, MemoryMappedFileAccess.Write);
                        // Pins the view and stores its base address in pointer, which Update and
                        // the release branch dereference directly.
                        accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
                    }
                }
                catch
                {
                    // Any failure during creation releases whatever was created, leaving mmf null
                    // so a later call can retry.
                    pointer = null;
                    accessor?.Dispose();
                    mmf?.Dispose();
                    accessor = null;
                    mmf = null;
                }
            }
            else
            {
                //We clear all moves
                if (mmf != null)
                {
                    // The pose is zeroed before release, so a reader of the shared block sees a
                    // neutral position rather than the last correction.
                    _6DofData.SixDofData* p = (_6DofData.SixDofData*)pointer;
                    p->sway = 0;
                    p->surge = 0;
                    p->heave = 0;
                    p->yaw = 0;
                    p->roll = 0;
                    p->pitch = 0;
                }

                // The pointer is cleared before the accessor is disposed, so no stale address
                // remains after release.
                pointer = (byte*)IntPtr.Zero;
                accessor?.Dispose();
                mmf?.Dispose();
                accessor = null;
                mmf = null;
            }

        }
    }
}
