/*
 * Exchanges data with the OpenXR motion compensation tool through a named shared-memory block that
 * holds an EstimatorTelemetry struct. While compensation is enabled, Allocate opens the block on a
 * timer and closes and reopens it once it has been open for over a second. When compensation is
 * turned off, Allocate writes zero offsets and Connected false into the block before releasing it.
 * Update writes the rig's rotation-center offsets into the block, and GetPose reads the tool's
 * pose, scales it into a motion state and caches a telemetry snapshot. UpdateUIData copies those
 * cached values into the UI-bound properties.
 */
using ACToolsUtilities.Serialisation;
using IniParser.Exceptions;
using IniParser.Model;
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.MotionCompensation.OpenXR.CorEstimator;
using Simhub.Plugins.Motion.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.MotionCompensation.OpenXR
{
    /// <summary>
    /// Unsafe because the shared block is accessed through a raw byte pointer cast to
    /// EstimatorTelemetry; the base class is constructed with a separate mapping name for the rig
    /// pose.
    /// </summary>
    public unsafe class OpenXRMotionCompensation : SixDofsMotionCompensation
    {
        private bool enableCorEstimatorReceiver;
        /// <summary>
        /// Name of the shared-memory block the tool exposes; the "Local\\" prefix keeps it in the
        /// current session's namespace.
        /// </summary>
        private string MapName = "Local\\OXRMC_Telemetry";
        /// <summary>
        /// Mapping, view and raw pointer are opened and released together; tmmf being non-null is
        /// the check every method uses before dereferencing tpointer.
        /// </summary>
        private MemoryMappedFile tmmf;
        private MemoryMappedViewAccessor taccessor;
        private byte* tpointer;
        /// <summary>
        /// Time of the last open attempt; default means the next Allocate may retry at once,
        /// because the elapsed time is then very large.
        /// </summary>
        private DateTime lastAttempt;
        // Delay between attemps to connect to OXRMC via memory mapping
        private TimeSpan retryDelay = TimeSpan.FromSeconds(2);
        /// <summary>
        /// estimatorRunning, LastState and EstimatorTelemetry are working values; their UI
        /// counterparts change only in UpdateUIData.
        /// </summary>
        private bool estimatorRunning = false;
        private bool estimatorRunningUI = false;
        private bool wasSendingPose = false;

        /// <summary>
        /// Multiplier applied to every axis in GetPose; 0.5 drives each axis to half its geometry
        /// maximum for a full-scale pose value.
        /// </summary>
        private double scale= 0.5;

        private bool poseActive;

        private EstimatorMotionState LastState;
        private EstimatorMotionState lastStateUI;




        [JsonIgnore]
        public bool EnableCorEstimatorReceiver
        {
            get => enableCorEstimatorReceiver;
            set
            {
                if (enableCorEstimatorReceiver == value) return;
                enableCorEstimatorReceiver = value;
                OnPropertyChanged(nameof(EnableCorEstimatorReceiver));
            }
        }

        /// <summary>
        /// Setting Scale also notifies ScaleUI, so a percent-bound control refreshes when the
        /// fraction changes directly.
        /// </summary>
        public double Scale
        {
            get => scale;
            set
            {
                if (scale == value) return;
                scale = value;
                OnPropertyChanged(nameof(ScaleUI));
                OnPropertyChanged(nameof(Scale));
            }
        }

        /// <summary>
        /// Percent view of Scale, e.g. 50 here stores 0.5 and 0.5 reads back as 50.
        /// </summary>
        [JsonIgnore]
        public double ScaleUI
        {
            get => Scale * 100;
            set
            { 
                if (ScaleUI == value) return;
                Scale = value / 100;
                OnPropertyChanged(nameof(ScaleUI));
            }
        }

        public OpenXRMotionCompensation() : base("Local\\motionRigPose")
        {
        }

        /// <summary>
        /// UI copy, filled only by UpdateUIData; the private EstimatorTelemetry below is the
        /// working copy GetPose writes to.
        /// </summary>
        public EstimatorTelemetryModel EstimatorTelemetryUI { get; } = new EstimatorTelemetryModel();
        private EstimatorTelemetryModel EstimatorTelemetry { get; } = new EstimatorTelemetryModel();

        /// <summary>
        /// Runs the base update first, then publishes the primary geometry's rotation center to the
        /// tool when the block is open.
        /// </summary>
        public override void Update(CompositeGeometryResult conpositeGeometryResult, SixDofsMotionCompensationSettings sixDofsMotionCompensationSettings, SixDofsMotionCompensationSettings secondarySixDofsMotionCompensationSettings, MotionCompensationFilterSettings MotionCompensationFilterSettings, MotionCompensationOverride motionCompensationOverride, SensorValues sensorValues, bool isGoingToZero, bool continousYaw)
        {
            base.Update(conpositeGeometryResult, sixDofsMotionCompensationSettings, secondarySixDofsMotionCompensationSettings, MotionCompensationFilterSettings, motionCompensationOverride, sensorValues, isGoingToZero, continousYaw);

            if (tmmf != null) {
                EstimatorTelemetry* tData = (EstimatorTelemetry*)tpointer;
                var p = conpositeGeometryResult.PrimaryGeometryResult.MotionCompensationRotationCenter;
                tData->OffsetHeave = p.Heave;
                tData->OffsetSurge = p.Surge;
                tData->OffsetSway = p.Sway;
                // Marks the link as live for the tool; Allocate clears this flag when compensation
                // is disabled.
                tData->Connected = true;
            }
        }

        /// <summary>
        /// Reports the value Allocate stored in estimatorRunning, but only as of the last
        /// UpdateUIData call.
        /// </summary>
        public bool EstimatorRunning
        {
            get => estimatorRunningUI;
            set
            {
                if (estimatorRunningUI == value) return;
                estimatorRunningUI = value;
                OnPropertyChanged(nameof(EstimatorRunning));
            }
        }
        /// <summary>
        /// Opens and recycles the shared block while enabled, and tears it down otherwise, then
        /// records whether it is open.
        /// </summary>
        public override void Allocate(bool globalActivation)
        {
            base.Allocate(globalActivation);
            
            if (Settings.IsEnabled && globalActivation)
            {
                try
                {
                    // Computed once before any reset, so the close step and the reopen step below
                    // both compare against the same earlier attempt time.
                    var timeSpan = DateTime.UtcNow - lastAttempt;

                    // If it's still connected, disconnect it everytime we check this, this is closer to real-time
                    if (tmmf != null && timeSpan > TimeSpan.FromSeconds(1))
                    {
                        // The pointer taken with AcquirePointer holds a reference on the view
                        // handle and must be released before the accessor is disposed.
                        if (tpointer != null)
                            taccessor.SafeMemoryMappedViewHandle.ReleasePointer();
                        tpointer = null;
                        taccessor?.Dispose();
                        tmmf?.Dispose();
                        taccessor = null;
                        tmmf = null;
                        // Resetting the time lets the next call reopen immediately; in this call
                        // the reopen happens only if more than retryDelay (2 s) had already
                        // passed.
                        lastAttempt = default;
                    }

                    if (tmmf == null && timeSpan > retryDelay)
                    {
                        // Stamped before opening, so a failed or absent mapping waits a full
                        // retryDelay before the next try, and the catch below keeps that wait.
                        lastAttempt = DateTime.UtcNow;

                        tmmf = MapName.TryOpenIfExists(
                          MemoryMappedFileRights.ReadWrite,
                          HandleInheritability.None);

                        if (tmmf != null)
                        {
                            // Create a view accessor and get a pointer
                            taccessor = tmmf.CreateViewAccessor(0, Marshal.SizeOf<EstimatorTelemetry>(), MemoryMappedFileAccess.Write);
                            // Only the first Marshal.SizeOf<EstimatorTelemetry>() bytes are
                            // mapped, so the struct layout must match the block the tool writes.
                            taccessor.SafeMemoryMappedViewHandle.AcquirePointer(ref tpointer);
                        }
                    }
                }
                catch
                {
                    // Any failure while opening drops all three handles, releasing the pointer
                    // first, so tmmf stays null and no method dereferences a stale pointer.
                    if (tpointer != null)
                        taccessor.SafeMemoryMappedViewHandle.ReleasePointer();
                    tpointer = null;
                    taccessor?.Dispose();
                    tmmf?.Dispose();
                    taccessor = null;
                    tmmf = null;
                }
            }
            else
            {
                // Before release, the tool is told the rig is gone by zeroing the offsets and
                // clearing Connected.
                if (tmmf != null)
                {
                    EstimatorTelemetry* tData = (EstimatorTelemetry*)tpointer;
                    tData->OffsetHeave = 0;
                    tData->OffsetSurge = 0;
                    tData->OffsetSway = 0;
                    tData->Connected = false;
                }

                if (tpointer != null)
                    taccessor.SafeMemoryMappedViewHandle.ReleasePointer();
                tpointer = null;
                taccessor?.Dispose();
                tmmf?.Dispose();
                taccessor = null;
                tmmf = null;
            }

            // Only true when the block is open at the end of this call.
            estimatorRunning = tmmf != null;
        }

        public bool PoseActive
        {
            get => poseActive;
            set
            {
                if (poseActive == value) return;
                poseActive = value;
                OnPropertyChanged(nameof(PoseActive));
            }
        }

        /// <summary>
        /// Assigned from LastState in UpdateUIData; notification fires only when Equals reports a
        /// different value.
        /// </summary>
        public EstimatorMotionState LastStateUI
        {
            get => lastStateUI;
            private set
            {
                if (Equals(lastStateUI, value)) return;
                lastStateUI = value;
                OnPropertyChanged(nameof(LastStateUI));
            }
        }

        /// <summary>
        /// Publishes the working values from GetPose and Allocate to the bound properties in one
        /// step; skipping it leaves the UI on its previous snapshot.
        /// </summary>
        public void UpdateUIData()
        {
            PoseActive = wasSendingPose;
            EstimatorTelemetryUI.Sway = EstimatorTelemetry.Sway;
            EstimatorTelemetryUI.Surge = EstimatorTelemetry.Surge;
            EstimatorTelemetryUI.Heave = EstimatorTelemetry.Heave;
            EstimatorTelemetryUI.Yaw = EstimatorTelemetry.Yaw;
            EstimatorTelemetryUI.Roll = EstimatorTelemetry.Roll;
            EstimatorTelemetryUI.Pitch = EstimatorTelemetry.Pitch;
            EstimatorTelemetryUI.Active = EstimatorTelemetry.Active;
            EstimatorTelemetryUI.OffsetSway = EstimatorTelemetry.OffsetSway;
            EstimatorTelemetryUI.OffsetSurge = EstimatorTelemetry.OffsetSurge;
            EstimatorTelemetryUI.OffsetHeave = EstimatorTelemetry.OffsetHeave;
            EstimatorTelemetryUI.OffsetYaw = EstimatorTelemetry.OffsetYaw;
            EstimatorTelemetryUI.OffsetRoll = EstimatorTelemetry.OffsetRoll;
            EstimatorTelemetryUI.OffsetPitch = EstimatorTelemetry.OffsetPitch;
            EstimatorTelemetryUI.Connected = EstimatorTelemetry.Connected;
            EstimatorTelemetryUI.Ready = EstimatorTelemetry.Ready;
            LastStateUI = LastState;
            EstimatorRunning = estimatorRunning;
        }

        /// <summary>
        /// Returns null when the receiver is disabled; otherwise it always returns a state, built
        /// from zeroed telemetry if no block is open.
        /// </summary>
        internal GroupedMotionState GetPose(IMotionGeometry geometry, ITimeData timeData, MotionDevice motionDevice) {
            if (EnableCorEstimatorReceiver)
            {
                // Just use a dummy telemetry if one couldn't be allocated
                EstimatorTelemetry tDummy = new EstimatorTelemetry();
                // The dummy lives on this method's stack, so the pointer to it is used only inside
                // this call.
                EstimatorTelemetry* tData = &tDummy;

                if (tmmf != null) 
                    tData = (EstimatorTelemetry*)tpointer;

                // Only logs and clears the flag here; the pose is still built, and the flag is set
                // again further down only while the tool's pose is active.
                if (!tData->Active) {
                    if (wasSendingPose) {
                        MotionLogging.Current.Info("Stopped receiving OXRCM COR calibration pose");
                    }
                    wasSendingPose = false;
                }

                EstimatorMotionState motionState = new EstimatorMotionState();
                // Each axis below is set, and its Show flag raised, only if the geometry lists it
                // as an input axis.
                var outputAxes = geometry.GetInputMotionAxis(false, true).ToList();

                if (outputAxes.Contains(MotionAxis.PitchDegrees)) {
                    // Each value is pose value times axis maximum times Scale, with pitch negated.
                    // Example: Pitch 0.5, max 10, Scale 0.5 gives -2.5 degrees; a missing or
                    // negative maximum counts as 0 and yields 0.
                    motionState.PitchDegrees = -tData->Pitch * Math.Max(0, geometry.GetMotionAxisMaxValue(MotionAxis.PitchDegrees).GetValueOrDefault()) * Scale;
                    motionState.ShowPitch = true;
                }
                if (outputAxes.Contains(MotionAxis.RollDegrees)) {
                    motionState.RollDegrees = tData->Roll * Math.Max(0, geometry.GetMotionAxisMaxValue(MotionAxis.RollDegrees).GetValueOrDefault()) * Scale;
                    motionState.ShowRoll = true;
                }
                if (outputAxes.Contains(MotionAxis.SwayMm)) {
                    motionState.SwayMm = tData->Sway * Math.Max(0, geometry.GetMotionAxisMaxValue(MotionAxis.SwayMm).GetValueOrDefault()) * Scale;
                    motionState.ShowSway = true;
                }
                if (outputAxes.Contains(MotionAxis.YawDegrees)) {
                    motionState.YawDegrees = tData->Yaw * Math.Max(0, geometry.GetMotionAxisMaxValue(MotionAxis.YawDegrees).GetValueOrDefault()) * Scale;
                    motionState.ShowYaw = true;
                }
                if (outputAxes.Contains(MotionAxis.ExtraTLDegrees)) {
                    // Driven by the yaw value, like YawDegrees, but scaled by this axis's own
                    // maximum.
                    motionState.ExtraTLDegrees = tData->Yaw * Math.Max(0, geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLDegrees).GetValueOrDefault()) * Scale;
                    motionState.ShowExtraTL = true;
                }
                if (outputAxes.Contains(MotionAxis.ExtraTLFrontMm)) {
                    // Front and rear each combine yaw and sway, with yaw opposite on the front.
                    // Example: Yaw 0.2, Sway 0.1, both maxima 100, Scale 0.5 gives front
                    // (-0.2+0.1)*50 = -5 and rear (0.2+0.1)*50 = 15; rear is written only when the
                    // front axis is present.
                    motionState.ExtraTLFrontMm = -tData->Yaw * Math.Max(0, geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLFrontMm).GetValueOrDefault()) * Scale;
                    motionState.ExtraTLRearMm = tData->Yaw * Math.Max(0, geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLRearMm).GetValueOrDefault()) * Scale;
                    motionState.ExtraTLFrontMm += tData->Sway * Math.Max(0, geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLFrontMm).GetValueOrDefault()) * Scale;
                    motionState.ExtraTLRearMm += tData->Sway * Math.Max(0, geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLRearMm).GetValueOrDefault()) * Scale; 
                    motionState.ShowExtraTLFrontRear = true;
                }

                if (tData->Active && !wasSendingPose) {
                    MotionLogging.Current.Info("Started receiving OXRCM COR calibration pose");                       
                }
                // The snapshot keeps all fields, including surge and heave, which no axis above
                // uses.
                EstimatorTelemetry.Sway = tData->Sway;
                EstimatorTelemetry.Surge = tData->Surge;
                EstimatorTelemetry.Heave = tData->Heave;
                EstimatorTelemetry.Yaw = tData->Yaw;
                EstimatorTelemetry.Roll = tData->Roll;
                EstimatorTelemetry.Pitch = tData->Pitch;
                EstimatorTelemetry.Active = tData->Active;
                EstimatorTelemetry.OffsetSway = tData->OffsetSway;
                EstimatorTelemetry.OffsetSurge = tData->OffsetSurge;
                EstimatorTelemetry.OffsetHeave = tData->OffsetHeave;
                EstimatorTelemetry.OffsetYaw = tData->OffsetYaw;
                EstimatorTelemetry.OffsetRoll = tData->OffsetRoll;
                EstimatorTelemetry.OffsetPitch = tData->OffsetPitch;
                EstimatorTelemetry.Connected = tData->Connected;
                EstimatorTelemetry.Ready = tData->Ready;

                // Stored after the start-log check above, so that check sees the previous call's
                // value.
                wasSendingPose = tData->Active;

                LastState = motionState;

                return new GroupedMotionState("OXRMCTelemetry") { PrimaryState = motionState };
            }

            // Disabled receiver: clearing the snapshot and the flag means a later enable logs a
            // fresh start.
            EstimatorTelemetry.Clear();
            wasSendingPose = false;
            return null;
        }

        /// <summary>
        /// Motion state that also records which axes GetPose filled; the Show flags have internal
        /// setters, so only this assembly sets them.
        /// </summary>
        public class EstimatorMotionState : MotionState
        {
            private bool showPitch;
            private bool showRoll;
            private bool showSway;
            private bool showExtraTL;
            private bool showExtraTLFrontRear;
            private bool showYaw;

            public EstimatorMotionState()
            {

            }

            public EstimatorMotionState(IMotionState state) : base(state)
            {

            }

            /// <summary>
            /// Each Show flag raises change notification only when its value actually changes.
            /// </summary>
            public bool ShowPitch
            {
                get => showPitch;
                internal set
                {
                    if (showPitch == value) return;
                    showPitch = value;
                    OnPropertyChanged(nameof(ShowPitch));
                }
            }

            public bool ShowRoll
            {
                get => showRoll;
                internal set
                {
                    if (showRoll == value) return;
                    showRoll = value;
                    OnPropertyChanged(nameof(ShowRoll));
                }
            }

            public bool ShowSway
            {
                get => showSway;
                internal set
                {
                    if (showSway == value) return;
                    showSway = value;
                    OnPropertyChanged(nameof(ShowSway));
                }
            }

            public bool ShowExtraTL
            {
                get => showExtraTL;
                internal set
                {
                    if (showExtraTL == value) return;
                    showExtraTL = value;
                    OnPropertyChanged(nameof(ShowExtraTL));
                }
            }

            public bool ShowExtraTLFrontRear
            {
                get => showExtraTLFrontRear;
                internal set
                {
                    if (showExtraTLFrontRear == value) return;
                    showExtraTLFrontRear = value;
                    OnPropertyChanged(nameof(ShowExtraTLFrontRear));
                }
            }

            public bool ShowYaw
            {
                get => showYaw;
                internal set
                {
                    if (showYaw == value) return;
                    showYaw = value;
                    OnPropertyChanged(nameof(ShowYaw));
                }
            }
        }
    }
}
