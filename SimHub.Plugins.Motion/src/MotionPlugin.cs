/*
 * Turns game telemetry into motion platform input and exposes the motion settings to the host as
 * properties and actions. On each frame, DataUpdate builds a MotionInputData from the game data
 * and hands it to the motion worker through SetCurrentGameState. On-track frames also feed the
 * track profiler, the smoothed pitch averages and a session recorder, and they run the trial
 * clock. Init loads and migrates the settings, and only on its first call it creates the worker,
 * the UI timer and the serial scanner hook; on every call it registers the properties and actions,
 * which read MotionPluginSettings.CurrentDevice when they run. Init must run before DataUpdate or
 * the UI timer, and PreFinalize saves the recorder and disposes the worker at exit.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SerialDash;
using SimHub;
using SimHub.Licensing;
using SimHub.Motion;
using SimHub.Plugins;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Effects.Implementations;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using SimHub.Plugins.Motion.Outputs.YawVR;
using SimHub.Plugins.Motion.TrackProfiler;
using SimHub.Plugins.Motion.UI;
using SimHub.Plugins.Motion.UI.VehicleViews;
using Simhub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.WPF;

namespace SimHub.Plugins.Motion
{
    /// <summary>
    /// The attributes carry the plugin's name, author and description for the host. The interfaces
    /// let the host push frame data through DataUpdate, ask for a settings view, list dynamic
    /// button actions, and call the save and finalize hooks.
    /// </summary>
    [PluginDescription("Allows to drive 3DOF 4linear actuator platforms (Through Telvatra controller, VNM)")]
    [PluginName("Motion")]
    [PluginAuthor("SimHub")]
    [NoAutoEnablePluginAttribute]
    [AddOnPlugin("https://www.motion-addon.example/")]
    [CertifiedPlugin]
    public class MotionPlugin : IPlugin, IDataPlugin, IWPFSettingsV2, IWPFSettings, IMainMenu, IReusable, ILimitedUIWidth, IDynamicActionPlugin, IRTDataPlugin, ISettingPlugin, IWPFSettingsNoTitle
    {
        /// <summary>
        /// One clock is shared by two users: DataUpdate reads the frame delta from it through
        /// GetDtMs, and Init passes the same instance to the motion worker.
        /// </summary>
        TimeWatcher timeWatcher = new TimeWatcher();
        /// <summary>
        /// Holds the recorded track profiles. The constructor hands it to the track profiler,
        /// UpdatePitchData asks it for the pitch at the car's position, and
        /// ResetCurrentTrackProfile refreshes it.
        /// </summary>
        TrackProfileAggregator TrackProfileAggregator = new TrackProfileAggregator();
        /// <summary>
        /// Created in Init and cleared in PreFinalize. DataUpdate and the UI timer call it
        /// directly, so both need Init to have run first.
        /// </summary>
        MotionWorkerBase motionWorker;
        /// <summary>
        /// Collects track points on clean on-track frames in UpdatePitchData, and drops them
        /// whenever the car is in the pits, off track, or profiling is unavailable.
        /// </summary>
        TrackProfiler.TrackProfiler trackProfiler;
        /// <summary>
        /// Null between on-track stretches. DataUpdate creates it on the first live frame and saves
        /// and clears it on the first frame that is not live.
        /// </summary>
        SessionRecorder SessionRecorder;
        /// <summary>
        /// Averages the MaxPitch values that UpdatePitchData enqueues over the last 2000 ms. The
        /// sibling below does the same for MinPitch.
        /// </summary>
        TimeMovingAverage tmoMax = new TimeMovingAverage() { MaxTimeMs = 2000 };
        TimeMovingAverage tmoMin = new TimeMovingAverage() { MaxTimeMs = 2000 };
        /// <summary>
        /// Set by the Recording.MarkMotionTelemetryRecord action, copied into the recorder on every
        /// live frame, and reset to false whenever the recorder is saved.
        /// </summary>
        bool Keep;
        Stopwatch sw;
        /// <summary>
        /// Turns the packet time and raw yaw of each live frame into a yaw rate for
        /// OrientationYawChangePerSecond.
        /// </summary>
        YawTracker YawTracker = new YawTracker();

        public PluginManager PluginManager { get; set; }
        /// <summary>
        /// Loaded once by Init. Almost every method and registered delegate dereferences it
        /// directly, so it must be set before any of them run.
        /// </summary>
        public MotionPluginSettings MotionPluginSettings { get; set; }
        public System.Windows.Media.ImageSource PictureIcon => Ressources.Icons.CarSeat.ToIcon();
        public string LeftMenuTitle => "Motion";
        public int Priority => -9999;

        public string IconName => null;
        /// <summary>
        /// Created and started in the first Init. Each tick asks the worker to refresh its UI data,
        /// and PreFinalize stops it.
        /// </summary>
        public DispatcherTimer UITimer { get; private set; }
        /// <summary>
        /// While true, DataUpdate still refreshes licence flags and settings, but it builds no
        /// MotionInputData and calls nothing on the worker.
        /// </summary>
        internal bool externalInput { get; set; }

        /// <summary>
        /// The result of the last track pitch lookup. It is null after any frame that is not live,
        /// and it carries IsReady=false while the profiler toggle is off. The property delegates
        /// read it with null checks.
        /// </summary>
        public TrackProfileAggregatorResult PitchData { get; set; }


        /// <summary>
        /// Only wires the profiler to the shared aggregator. Settings, the worker and the timer are
        /// created later in Init.
        /// </summary>
        public MotionPlugin()
        {
            trackProfiler = new TrackProfiler.TrackProfiler(TrackProfileAggregator);
        }

        #region get plugin setting values

        /// <summary>
        /// Backs the Gain properties and the gain messages of AttachGlobalGainControls. For
        /// example, a category whose gain entry holds 80 reports 80.
        /// </summary>
        private double GetGainValue(MotionCategory category, MotionTarget motionTarget)
        {
            if (MotionPluginSettings.CurrentDevice?.CurrentProfile?.ProfileSettings == null)
            {
                return 0;
            }
            // Returns 0 when there are no profile settings, and 100 when the category has no gain
            // entry yet.
            return GetGain(category, motionTarget)?.Gain ?? 100;
        }

        /// <summary>
        /// Returns the stored CategoryGain object itself rather than a copy of its value, so the
        /// increment and decrement actions change the profile in place.
        /// </summary>
        CategoryGain GetGain(MotionCategory category, MotionTarget motionTarget)
        {
            if (MotionPluginSettings.CurrentDevice?.CurrentProfile?.ProfileSettings == null)
            {
                return null;
            }
            return MotionPluginSettings.CurrentDevice.CurrentProfile.ProfileSettings.GetGain(category, motionTarget);
        }

        #endregion
        #region events

        /// <summary>
        /// The host calls this for each telemetry frame. Every frame goes to the worker unless
        /// external input is set, and only live on-track frames also fill the motion fields, drive
        /// the trial clock, the pitch lookup and the recorder.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data2)
        {
            // Works on a local copy of the ref argument, so the lambdas and the helpers never
            // write back into the caller's GameData.
            var data = data2;
            // Nothing runs while the application is exiting, which is the phase in which
            // PreApplicationExit disposes the worker and clears it.
            if (!pluginManager.IsApplicationExiting)
            {
                // Refreshed on every frame, so HasActiveMotionLicence, which is read a few lines
                // below, reflects the licence state of this frame.
                UpdateLicenceInfos();

                // The settings receive the frame before the input object is built and before
                // HasGearEngagedChanged is queried.
                MotionPluginSettings.DataUpdate(pluginManager, data);

                // When external input is set, this method sends nothing to the worker. It still
                // refreshes the licence info and the settings.
                if (!externalInput)
                {
                    // These base fields are set on every frame, live or not. InCar falls back to
                    // true when the game sends no feedback data, and VehicleModel falls back to an
                    // empty string.
                    var inputData = new MotionInputData()
                    {
                        GameConnected = data.GameRunning,
                        InCar = data?.NewData?.FeedbackData?.OnTrack ?? true,
                        GameCode = data.GameName,
                        GamePaused = data.GamePaused,
                        GameProcessDetected = data.RunningGameProcessDetected,
                        TimeData = timeWatcher.GetDtMs(),
                        GameData = data,
                        VehicleModel = data?.NewData?.CarModel ?? "",
                        /*Key data kind of "magic key global value"*/
                        IsKeyData = true
                    };
                    // This is queried on every frame, including off-track ones, but its result is
                    // copied into inputData only on the live branch.
                    bool gearEmgaged = MotionPluginSettings.HasGearEngagedChanged();

                    // Only live, unpaused, on-track frames fill the motion fields. Every other
                    // frame goes to the else branch, but it still reaches SetCurrentGameState
                    // below with the base fields only.
                    if (data.GameRunning && !data.GamePaused && data.NewData.FeedbackData != null && data.NewData.FeedbackData.OnTrack)
                    {
                        // The trial clock runs only when there is no active licence, the device is
                        // enabled and the welcome layer has been dismissed. Otherwise it is
                        // suspended on every on-track frame.
                        if (!MotionPluginSettings.HasActiveMotionLicence &&
                            MotionPluginSettings.CurrentDevice.IsEnabled &&
                            MotionPluginSettings.WelcomeLayerDismissed)
                        {
                            GlobalLicenseManager.StartMotionTrial();
                        }
                        else
                        {
                            GlobalLicenseManager.SuspendMotionTrial();
                        }

                        // Runs before the input fields are filled, so MaxIncomingPitch and
                        // MinIncomingPitch further down already include this frame's pitch.
                        UpdatePitchData(data);

                        // Read on every live frame, and used below to decide whether pit and pit
                        // lane flags reach the worker.
                        var capabilities = pluginManager.GameManager.GetFeedbackCapabilities();

                        // One recorder is kept per on-track stretch. It is created lazily on the
                        // first live frame and saved and dropped when the car leaves the track.
                        SessionRecorder = SessionRecorder ?? new SessionRecorder(data);
                        // The keep mark is copied every frame, so a mark made at any time during
                        // the stretch applies to the saved record.
                        SessionRecorder.ToKeep = Keep;

                        // When the profile, its settings or the flag is missing, this falls back
                        // to false, so the raw orientation values are used.
                        if (MotionPluginSettings.CurrentDevice?.CurrentProfile?.ProfileSettings?.UseSanitizedValuesForMotion ?? false)
                        {
                            // Every float in this branch goes through RemoveInvalidValues before
                            // it reaches the worker. The velocities below become 0 when the game
                            // gives none.
                            inputData.OrientationYawDegrees = InvalidValuesHelper.RemoveInvalidValues((float)data.NewData.OrientationYawSanitized);

                            /*
                             *  IMPORTANT NOTE !
                             *  Invert PITCH value as we want to mimic the visual movements of a physical platform.
                             *  This is inverted to minimize confusion because internally, this plugin uses the official simhub referential for our internal calcualtions.
                             *  
                             *  Simhub: nose up = positive pitch value
                             *  Motion plugin: nose up = negative pitch value
                             * */
                            inputData.OrientationPitchDegrees = InvalidValuesHelper.RemoveInvalidValues(-(float)data.NewData.OrientationPitchSanitized);

                            inputData.OrientationRollDegrees = InvalidValuesHelper.RemoveInvalidValues((float)data.NewData.OrientationRollSanitized);
                            inputData.OrientationPitchVelocityDegreesPerSecond = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.PitchChangeVelocitySanitized ?? 0));
                            inputData.OrientationRollVelocityDegreesPerSecond = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.RollChangeVelocitySanitized ?? 0));
                            inputData.OrientationYawVelocityDegreesPerSecond = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.YawChangeVelocitySanitized ?? 0));
                        }
                        else
                        {
                            inputData.OrientationYawDegrees = InvalidValuesHelper.RemoveInvalidValues((float)data.NewData.OrientationYaw);

                            /*
                             *  IMPORTANT NOTE !
                             *  Invert PITCH value as we want to mimic the visual movements of a physical platform.
                             *  This is inverted to minimize confusion because internally, this plugin uses the official simhub referential for our internal calcualtions.
                             *  
                             *  Simhub: nose up = positive pitch value
                             *  Motion plugin: nose up = negative pitch value
                             * */
                            inputData.OrientationPitchDegrees = InvalidValuesHelper.RemoveInvalidValues(-(float)data.NewData.OrientationPitch);

                            inputData.OrientationRollDegrees = InvalidValuesHelper.RemoveInvalidValues((float)data.NewData.OrientationRoll);
                            inputData.OrientationPitchVelocityDegreesPerSecond = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.PitchChangeVelocity ?? 0));
                            inputData.OrientationRollVelocityDegreesPerSecond = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.RollChangeVelocity ?? 0));
                            inputData.OrientationYawVelocityDegreesPerSecond = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.YawChangeVelocity ?? 0));
                        }

                        // A missing LocalVelocity gives 0 on all three axes.
                        inputData.LocalVelocityForward = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.LocalVelocity?.Forward ?? 0));
                        inputData.LocalVelocityLateral = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.LocalVelocity?.Lateral ?? 0));
                        inputData.LocalVelocityUpward = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.LocalVelocity?.Upward ?? 0));

                        // Any IsFlying value above zero counts as off the ground.
                        inputData.IsOffGround = data.NewData.FeedbackData.IsFlying > 0;

                        // These come from the same track fields that UpdatePitchData passes to the
                        // profiler.
                        inputData.TrackPositionPercent = InvalidValuesHelper.RemoveInvalidValues((float)data.NewData.TrackPositionPercent);
                        inputData.TrackLength = InvalidValuesHelper.RemoveInvalidValues((float)data.NewData.TrackLength);

                        // An acceleration the game does not supply becomes 0.
                        inputData.AccelerationSway = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.AccelerationSway ?? 0f));
                        inputData.AccelerationSurge = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.AccelerationSurge ?? 0f));
                        inputData.AccelerationHeave = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.AccelerationHeave ?? 0f));

                        // With no car coordinates, a four-element zero array is used so that
                        // consumers always get an array.
                        inputData.WorldCoordinates = data.NewData.CarCoordinates?.Select(i => (float)i).ToArray() ?? new float[4];
                        // Each suspension velocity is scaled by the motion ratio before invalid
                        // values are removed. For example, 0.5 m/s with a ratio of 0.8 gives 0.4.
                        inputData.SuspensionVelocityMs = data.NewData.FeedbackData.SuspensionVelocityMs.Select(i => InvalidValuesHelper.RemoveInvalidValues((float)i * (float)data.NewData.FeedbackData.SuspensionVelocityMsMotionRatio)).ToArray();
                        // Each wheel array is mapped element by element, so the result has the
                        // same length and wheel order as the game's array.
                        inputData.WheelSlip = data.NewData.FeedbackData.WheelSlip.Select(InvalidValuesHelper.RemoveInvalidValues).ToArray();
                        inputData.WheelsSpeed = data.NewData.FeedbackData.WheelSpeed.Select(InvalidValuesHelper.RemoveInvalidValues).ToArray();
                        inputData.WheelsRPS = data.NewData.FeedbackData.WheelRPS.Select(InvalidValuesHelper.RemoveInvalidValues).ToArray();
                        // When the game gives no kerb data, this becomes four false entries.
                        inputData.WheelsOnKerbs = data.NewData.FeedbackData.WheelsOnKerbs ?? new bool[4];

                        inputData.GroundSpeed = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.GroundSpeed ?? 0));

                        // The integer flags from the game are turned into booleans with a test for
                        // a value above zero, here and for TC and ABS below.
                        inputData.PitLimiterOn = data.NewData.PitLimiterOn > 0;
                        inputData.SpeedLimiterHit = data.NewData.FeedbackData.SpeedLimiterActive;
                        // The limiter speed comes in m/s and is stored in km/h, so 20 m/s becomes
                        // 72.
                        inputData.PitLimiterSpeed = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.PitLimiterSpeedMs * 3.6));

                        // Overwrites the GroundSpeed set above; when the game gives no ground
                        // speed, SpeedKmh is used instead of 0.
                        inputData.GroundSpeed = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.GroundSpeed ?? data.NewData.SpeedKmh));
                        // A missing direct traction loss value becomes 0.
                        inputData.DirectTractionLoss = InvalidValuesHelper.RemoveInvalidValues((float)(data.NewData.FeedbackData.DirectTractionLoss ?? 0));

                        inputData.TCActive = data.NewData.TCActive > 0;
                        inputData.ABSActive = data.NewData.ABSActive > 0;

                        // When the game's capabilities say to ignore pit lane changes, both flags
                        // are forced to false. For example, with IsInPit = 1 and
                        // IgnorePitLaneChangeForMotion set, the worker sees IsInPit = false.
                        inputData.IsInPit = !capabilities.IgnorePitLaneChangeForMotion && data.NewData.IsInPit > 0;
                        inputData.IsInPitLane = !capabilities.IgnorePitLaneChangeForMotion && data.NewData.IsInPitLane > 0;

                        inputData.RPMs = InvalidValuesHelper.RemoveInvalidValues(data.NewData.Rpms);
                        inputData.MaxRPMs = InvalidValuesHelper.RemoveInvalidValues(data.NewData.MaxRpm);

                        inputData.Brake = InvalidValuesHelper.RemoveInvalidValues(data.NewData.Brake);
                        inputData.Throttle = InvalidValuesHelper.RemoveInvalidValues(data.NewData.Throttle);
                        inputData.Clutch = InvalidValuesHelper.RemoveInvalidValues(data.NewData.Clutch);
                        inputData.HandBrake = InvalidValuesHelper.RemoveInvalidValues(data.NewData.Handbrake);
                        inputData.Gear = data.NewData.Gear;
                        // This is the value queried before the branch, so the gear change reaches
                        // the worker on this frame only.
                        inputData.GearChangeFromInputs = gearEmgaged;

                        // Flight values fall back to zero contacts and not on the ground.
                        inputData.FlightGroundContactsCount = data.NewData.FeedbackData?.FlightGroundContactsCount ?? 0;
                        inputData.FlightIsOnGround = data.NewData.FeedbackData?.FlightIsOnGround ?? false;

                        // The unfiltered and belt copies are taken from the values already written
                        // to inputData, so they get the same sanitizing and the same pitch
                        // inversion.
                        inputData.UnfilteredAccelerationSurge = InvalidValuesHelper.RemoveInvalidValues(inputData.AccelerationSurge);
                        inputData.UnfilteredAccelerationHeave = InvalidValuesHelper.RemoveInvalidValues(inputData.AccelerationHeave);
                        inputData.UnfilteredAccelerationSway = InvalidValuesHelper.RemoveInvalidValues(inputData.AccelerationSway);
                        inputData.UnfilteredOrientationPitchDegrees = InvalidValuesHelper.RemoveInvalidValues(inputData.OrientationPitchDegrees);

                        inputData.BeltAccelerationSurge = InvalidValuesHelper.RemoveInvalidValues(inputData.AccelerationSurge);
                        inputData.BeltAccelerationHeave = InvalidValuesHelper.RemoveInvalidValues(inputData.AccelerationHeave);
                        inputData.BeltAccelerationSway = InvalidValuesHelper.RemoveInvalidValues(inputData.AccelerationSway);

                        // The max and min pitch are averaged over a 2000 ms window. Both queues
                        // are cleared whenever the car is not on track, so stale slope values do
                        // not carry into the next run.
                        inputData.MaxIncomingPitch = InvalidValuesHelper.RemoveInvalidValues(tmoMax.CurrentAverage);
                        inputData.MinIncomingPitch = InvalidValuesHelper.RemoveInvalidValues(tmoMin.CurrentAverage);

                        // This is fed from the raw OrientationYaw even when the sanitized values
                        // are chosen above, and it is updated only on live frames.
                        inputData.OrientationYawChangePerSecond = YawTracker.GetYawChangePerSecond(data.NewData.PacketTime, data.NewData.OrientationYaw);

                        // On every live frame that carries the restart flag, the effects processor
                        // is told that the session restarted.
                        if (data.NewData.IsSessionRestart)
                        {
                            MotionPluginSettings.CurrentDevice.EffectsProcessor.TriggerSessionRestart();
                        }

                        // The frame is appended after all fields are filled, so the record holds
                        // the same input the worker receives.
                        SessionRecorder?.AppendData(inputData);
                    }
                    else
                    {
                        // Clearing both windows means the first live frame afterwards starts its
                        // averages from that frame's pitch alone.
                        tmoMax.Clear();
                        tmoMin.Clear();

                        // The trial clock is paused on every frame that is not live, whatever the
                        // licence state.
                        GlobalLicenseManager.SuspendMotionTrial();

                        // Points collected for the current lap are dropped, and the pitch
                        // properties read null until the next live frame.
                        trackProfiler.Discard();
                        PitchData = null;

                        // Save runs before Keep is reset, so the keep mark still applies to the
                        // record being closed.
                        SessionRecorder?.Save();
                        Keep = false;
                        // The next live frame creates a fresh recorder for the new stretch.
                        SessionRecorder = null;
                    }


                    // Runs for both the on-track and the off-track frames. Skipping it off track
                    // would leave the worker with the last live state.
                    motionWorker.SetCurrentGameState(inputData);
                }
            }
        }

        /// <summary>
        /// Called only from the live branch of DataUpdate. It first feeds or resets the profiler,
        /// then looks up the pitch and pushes the max and min into the two time windows.
        /// </summary>
        private void UpdatePitchData(GameData data)
        {
            /*
             * We only record tracks that are in the graph view, not into the pitlands
             *
             */
            if ((data.NewData.IsInPit > 0 || data.NewData.IsInPitLane > 0) || !MotionPluginSettings.TrackProfilerAvailable || !MotionPluginSettings.CurrentDevice.PowerFeatures.EnableTrackProfiler)
            {
                // Discard runs on every frame that meets one of these conditions, so a lap that
                // passes through the pits or starts while profiling is off is not kept.
                trackProfiler.Discard();
            }
            else
            {
                // Relative coordinates are used when the game gives them, with absolute ones as
                // the fallback. The pit argument is false on this branch, because frames in the
                // pit or pit lane take the Discard branch.
                trackProfiler.AddPoint(data.GameName, data.NewData.TrackPositionPercent, data.NewData.RelativeCarCoordinates ?? data.NewData.CarCoordinates,
                  data.NewData.CarId, data.NewData.TrackIdWithConfig, data.NewData.TrackLength,
                  data.NewData.IsInPit > 0 || data.NewData.IsInPitLane > 0,
                  data.NewData.TrackCode);
            }

            // The pitch lookup follows the user toggle and not the availability checks above. When
            // it is off, an IsReady=false result still goes into the averages.
            if (MotionPluginSettings.EnableTrackProfiler)
            {
                // Looks up the stored profile for this game, track configuration and length at the
                // car's position, using the configured profiler distance.
                PitchData = TrackProfileAggregator.GetTrackPitch(data.GameName, data.NewData.TrackIdWithConfig, data.NewData.TrackLength, data.NewData.TrackPositionPercent, MotionPluginSettings.TrackProfilerDistance);
            }
            else
            {
                PitchData = new TrackProfileAggregatorResult() { IsReady = false };
            }

            // This expects GetTrackPitch to return a result that is not null, because MaxPitch and
            // MinPitch are read here without a null check.
            tmoMax.Enqueue(PitchData.MaxPitch);
            tmoMin.Enqueue(PitchData.MinPitch);
        }

        /// <summary>
        /// Host session end: any open record is saved and the keep mark cleared. The worker and the
        /// timer stay alive.
        /// </summary>
        public void End(PluginManager pluginManager)
        {
            SessionRecorder?.Save();
            SessionRecorder = null;
            Keep = false;
        }

        #endregion

        #region Save Settings
        /// <summary>
        /// Writes the whole settings object under the V3 key that Init reads first, then lets each
        /// device run its post-save step.
        /// </summary>
        public void SaveSettings()
        {
            this.SaveCommonSettings("GeneralSettingsV3", MotionPluginSettings);

            foreach (var device in MotionPluginSettings.Devices)
            {
                device.AfterSaving();
            }
        }
        #endregion

        #region App lifetime
        /// <summary>
        /// The host's exit hook and the PreApplicationExit event both lead to PreFinalize.
        /// </summary>
        public void PreApplicationExit()
        {
            PreFinalize();
        }

        /// <summary>
        /// The child views close and the recorder is saved before the worker is disposed. The
        /// worker reference is cleared last, so later UI ticks would hit null.
        /// </summary>
        void PreFinalize()
        {
            // Child views of every device close before the worker is disposed.
            foreach (MotionDevice device in MotionPluginSettings.Devices)
            {
                device.CloseChildViews();
            }

            SessionRecorder?.Save();
            Keep = false;
            SessionRecorder = null;

            // The null check lets a second PreFinalize skip the dispose once the worker has been
            // cleared.
            motionWorker?.Dispose();
            UITimer.Stop();
            motionWorker = null;
        }

        /// <summary>
        /// Reached both from the host and from the PreApplicationExit event, so PreFinalize can run
        /// more than once. The recorder and worker steps are written to be repeatable.
        /// </summary>
        public void FinalizePlugin()
        {
            PreFinalize();
            // Removing the handler stops the serial scanner from asking this plugin about ports. A
            // second removal of the same handler does nothing under .NET event rules.
            ComportScanner.Instance.CanBeScanned -= CanBeScanned;
        }

        #endregion

        #region render main view
        /// <summary>
        /// Caches the settings view, so every call after the first returns the same control.
        /// </summary>
        Control control;
        /// <summary>
        /// The settings UI receives the same MotionPluginSettings instance that DataUpdate and the
        /// actions use, so changes made in the view take effect at once.
        /// </summary>
        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // The settings view is built lazily on first display and then reused.
            control = control ?? new DeferredLoadingControl(() => new MotionSettingsUI { MotionPluginSettings = MotionPluginSettings });
            return control;
        }
        #endregion


        #region initialize plugin
        /// <summary>
        /// The first call loads, migrates and installs the settings and creates the runtime
        /// objects. Every call, including the first, registers the properties and actions and
        /// refreshes the state that depends on the game.
        /// </summary>
        public void Init(PluginManager pluginManager)
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory("Motion\\Presets");

            pluginManager.GameManager.SetHighPrecision();

            // Once settings are installed, later Init calls skip the loading, the migrations and
            // the creation of the worker and timer.
            if (MotionPluginSettings == null)
            {
                // Reads the V3 settings first and falls back to V2, then to defaults. SaveSettings
                // writes under the V3 key.
                var settings = this.ReadCommonSettings("GeneralSettingsV3", () => this.ReadCommonSettings("GeneralSettingsV2", () => new MotionPluginSettings()));
                // Guards against a null result from the reader even after both fallbacks.
                settings = settings ?? new MotionPluginSettings();

                #region Migrations

                //there should always be one device
                if (!settings.Devices.Any())
                {
                    settings.Devices.Add(new MotionDevice());
                }

                // Removes dictionary entries whose stored value is null, from both the past
                // geometries and the past axis maps.
                foreach (var device in settings.Devices)
                {
                    // ToList takes a snapshot, so entries with null values can be removed from the
                    // dictionary while it is being looped over.
                    foreach (var geometry in device.PastGeometries.ToList())
                    {
                        if (geometry.Value == null)
                        {
                            device.PastGeometries.Remove(geometry.Key);
                        }
                    }

                    foreach (var geometry in device.PastAxis.ToList())
                    {
                        if (geometry.Value == null)
                        {
                            device.PastAxis.Remove(geometry.Key);
                        }
                    }

                    // Unless every revision is kept, old ones are pruned by age. For example, with
                    // a limit of 30 days and revisions aged 5, 40 and 50 days, the 5-day one is
                    // newest and stays, and the other two are removed. A profile whose only
                    // revision is 50 days old keeps it.
                    if (!settings.ProfileRevisionsKeepAll)
                    {
                        foreach (var profile in device.Profiles.ToList())
                        {
                            // The newest revision of each profile is always kept. Only the older
                            // ones are dropped, and only once they pass the age limit in days.
                            var old = profile.Revisions.OrderByDescending(i => i.CreatedAt).Skip(1).ToList();

                            foreach (var o in old)
                            {
                                if (DateTime.Now - o.CreatedAt > TimeSpan.FromDays(settings.ProfileRevisionsKeepDays))
                                {
                                    profile.Revisions.Remove(o);
                                }
                            }
                        }
                    }
                }

                // Without an active licence the welcome layer shows again. DataUpdate only starts
                // the trial clock once the layer has been dismissed.
                if (!GlobalLicenseManager.HasActiveMotionLicence())
                {
                    settings.WelcomeLayerDismissed = false;
                }

                //cleanup ControllersAggregatorOutput crap formats
                foreach (var device in settings.Devices)
                {
                    // Aggregated output entries with no Output are dropped before the duplicate id
                    // pass below reads each Output's id.
                    device?.Output?.AggregatedOutputs?.RemoveAll(i => i.Output is null);
                }


                //NOTE 02/04/2026: this was not unique
                var sameguids = settings.Devices.SelectMany(i => i.Output?.AggregatedOutputs?.Select(c => c.Output) ?? new List<IMotionOutput>()).GroupBy(i => i.OutputId).Where(i => i.Count() > 1);
                // Outputs are grouped by OutputId across all devices. In each group the first
                // keeps its id and the rest get fresh ones. For example, three outputs sharing one
                // id leave one with the old id and two with new ids.
                foreach (var sameIdGroup in sameguids)
                {
                    //Skip first
                    foreach (var conflict in sameIdGroup.Skip(1))
                    {
                        conflict.OutputId = Guid.NewGuid();
                    }
                }

                // For each device, this pass converts old power settings, fixes the enabled state
                // from the start mode, ensures a profile, runs the surge migration and then calls
                // Init.
                foreach (var device in settings.Devices)
                {
                    // A one-time copy of the legacy ExtParams into PowerSettings. IsInitialized is
                    // set only when ExtParams existed, so a device without them is checked again
                    // on every load.
                    if (device.PowerSettings.IsInitialized == false && device.Output != null)
                    {
                        if (device?.Output?.SettingsBase?.ExtParams != null)
                        {
                            var jsonString = JObject.FromObject(device.Output.SettingsBase.ExtParams);

                            if (device.Output.SettingsBase.ExtParams != null)
                            {
                                var jsonSerializer = new JsonSerializer();
                                // Json.NET's Populate copies the matching properties of the
                                // ExtParams JSON onto the existing PowerSettings object.
                                // Properties absent from the JSON keep their current values.
                                jsonSerializer.Populate((device.Output.SettingsBase.ExtParams).CreateReader(), device.PowerSettings);
                            }

                            device.PowerSettings.IsInitialized = true;
                        }
                    }

                    /*
                        Force disable if the device is off otherwise the init won't work properly
                        the device is enabled automatically afterwars during the Simhub startup anyways.
                     */
                    if (device?.PowerSettings?.StartMode == OutputStartMode.Off)
                    {
                        device.IsEnabled = false;
                    }

                    /*
                       Force enable device if the actuator is on but the plugin setting says not
                       This may happen if user closes the simhub session without deactivating the plugin
                    */
                    if (device?.PowerSettings?.StartMode == OutputStartMode.AlwaysOn && (!device?.Output?.GetOutputConfigurationErrors(false)?.Any() ?? false))
                    {
                        // A device is enabled only when the configuration check returns an empty
                        // list. A list with errors leaves it as it is, and so does a null result,
                        // because the null-conditional chain then falls back to false.
                        device.IsEnabled = true;
                    }

                    /*
                     * There should always be at least 1 profile
                     */
                    if (!device.Profiles.Any())
                    {
                        device.Profiles.Add(new MotionEffectsProfile() { Name = "Default profile" });
                    }

                    /*
                     * Migration v2.1.4
                     */
                    if (device.SurgeAxis != null && !device.SurgeAxis.Settings.ReverseMigrated)
                    {
                        // Copies the surge axis Reverse flag into ForwardWhenBraking of every
                        // surge effect in every profile, for the default settings and for each
                        // preset.
                        foreach (var profile in device.Profiles)
                        {
                            foreach (var surgeAutoCal in profile.Effects.OfType<ExtraAxisSurgeEffect>())
                            {
                                surgeAutoCal.DefaultSettings.ForwardWhenBraking = device.SurgeAxis.Settings.Reverse;

                                foreach (var preset in surgeAutoCal.PresetSettings)
                                {
                                    // Presets without their own PresetSettings are skipped and
                                    // keep following the defaults.
                                    if (preset.Value.PresetSettings != null)
                                    {
                                        preset.Value.PresetSettings.ForwardWhenBraking = device.SurgeAxis.Settings.Reverse;
                                    }
                                }
                            }
                        }

                        // The flag is set after the copy, so the migration runs once for each
                        // surge axis.
                        device.SurgeAxis.Settings.ReverseMigrated = true;
                    }

                    // Init runs after the migrations and the profile guarantee above, so it always
                    // sees a device with at least one profile.
                    device.Init();
                }

                #endregion

                // CurrentDevice is used here without a null check. The step above guarantees at
                // least one device.
                settings.CurrentDevice.AfterLoading();

                // Assigned only after every migration. The null check at the top of this block
                // reads this property, so the block runs once per plugin instance.
                MotionPluginSettings = settings;

                // Attaches the shared motion log container to the settings.
                MotionPluginSettings.LogContainer = MotionLogging.MotionLogContainer;

                // Called after the assignment because it writes into MotionPluginSettings.
                UpdateLicenceInfos();

                // The worker, the timer and the scanner hook are created only on the first Init. A
                // later Init with settings already loaded only re-registers the properties and
                // actions below.
                motionWorker = new MotionWorkerSleep(MotionPluginSettings, timeWatcher);

                // Lets the plugin mark its serial ports as busy during port scans. FinalizePlugin
                // removes the hook.
                ComportScanner.Instance.CanBeScanned += CanBeScanned;

                UITimer = new DispatcherTimer(DispatcherPriority.Render);
                // 16 ms gives about 60 UI refreshes per second at render priority.
                UITimer.Interval = TimeSpan.FromMilliseconds(16);
                // Each tick forwards to the worker's UI refresh. The ticks run on the dispatcher
                // of the thread that ran Init.
                UITimer.Tick += UITimer_Tick;
                UITimer.Start();

                // Starts the cleanup of old record files without waiting for it.
                ClearObsoleteRecords();

            }

            // Dev mode is enabled just by the marker file existing, and it is checked again on
            // every Init.
            MotionPluginSettings.DevMode = File.Exists("Motion\\dev.txt");

            // Both properties read PrimaryOverflowPercent, each from its own target, and report 0
            // when no geometry result exists yet.
            this.AttachDelegate("Global.GeometryPrimaryOverflow",
             () => MotionPluginSettings.CurrentDevice?.LastCompositeGeometryResult?.GetTarget(MotionTarget.Primary)?.PrimaryOverflowPercent ?? 0);
            this.AttachDelegate("Global.GeometrySecondaryOverflow",
             () => MotionPluginSettings.CurrentDevice?.LastCompositeGeometryResult?.GetTarget(MotionTarget.Secondary)?.PrimaryOverflowPercent ?? 0);

            // These delegates read CurrentDevice at the moment each value is requested, so
            // switching devices changes what they report.
            this.AttachDelegate("Global.DeviceState",
               () => MotionPluginSettings.CurrentDevice.DeviceState.ToString());

            this.AttachDelegate("Global.MotionEnabled",
               () => MotionPluginSettings.CurrentDevice.IsEnabled);

            this.AttachDelegate("Global.ActiveMotionSetup",
               () => MotionPluginSettings.CurrentDevice.Name);

            // True only when the device is enabled and suspended. A suspended but disabled device
            // reports false.
            this.AttachDelegate("Global.MotionSuspended",
               () => MotionPluginSettings.CurrentDevice.IsEnabled && MotionPluginSettings.CurrentDevice.IsSuspended);

            // The shake score property is registered only when the dev marker file existed during
            // this Init.
            if (MotionPluginSettings.DevMode)
            {
                this.AttachDelegate("Global.Filter.ShakeScore",
                   () => MotionPluginSettings.CurrentDevice.EffectsProcessor.GetShakeScore());
            }

            // These helpers run on every Init, not only the first, and each registers its own
            // properties, messages and actions.
            AttachEffects(pluginManager);
            AttachBeltTensionerKeepParked(pluginManager);
            AttachPrimaryGains(pluginManager);
            AttachDetailAmplifier(pluginManager);
            AttachGlobalSmoothing(pluginManager);
            AttachBeltTensionerOffset(pluginManager);
            AttachMotionStates(pluginManager);
            AttachMC(pluginManager);
            AttachYawVRTemps(pluginManager);

            // Opens the compact effects view of the current device, and does nothing when there is
            // no current device.
            this.AddAction<MotionPlugin>("Global.OpenEffectsCompactView", (p, e) =>
            {
                if (MotionPluginSettings.CurrentDevice != null)
                {
                    MotionPluginSettings.CurrentDevice.MotionDeviceViewsManager.OpenCompactView();
                }
            });

            if (MotionPluginSettings.DevMode)
            {
                // A manual crash protection trigger, registered only in dev mode.
                this.AddAction<MotionPlugin>("Global.TriggerCrashProtection", (p, e) =>
                   {
                       if (MotionPluginSettings.CurrentDevice != null)
                       {
                           MotionPluginSettings.CurrentDevice.TriggerCrashProtection();
                       }
                   });
            }

            AttachQuickTest();
            AttachTrackProfiler(pluginManager);
            AttachMotionProfilePresets(pluginManager);
            AttachToggleCrashFilterSoundFeedback(pluginManager);

            // Game-dependent values are refreshed on every Init, so they follow the game that was
            // active when Init last ran.
            MotionPluginSettings.IsCustomGame = pluginManager.GameManager.IsCustomGame;
            MotionPluginSettings.CurrentGame = pluginManager.GameDescription;
            // The vehicle view shows flight content only for flight-family games.
            VehicleViewSettings.Instance.Showflight = pluginManager.GameFamily == GameReaderCommon.GameFamily.Flight;

            var capabilities = pluginManager.GameManager.GetFeedbackCapabilities();

            // Profiling needs both track progression and track length from the game. Without them
            // UpdatePitchData always discards.
            MotionPluginSettings.TrackProfilerAvailable = capabilities.HasTrackProgression && capabilities.HasTrackLength;

            // A new model is created on every Init and is also given to the profiler below, so
            // both use the same game code and family.
            MotionPluginSettings.TrackProfilerModel = new TrackProfilerModel();

            MotionPluginSettings.TrackProfilerModel.GameCode = pluginManager.GameName;

            MotionPluginSettings.TrackProfilerModel.GameFamily = pluginManager.GameFamily;

            // The current device is told that profiler availability may have changed.
            MotionPluginSettings?.CurrentDevice?.OnTrackProfilerAvailableChanged();

            trackProfiler.TrackProfilerModel = MotionPluginSettings.TrackProfilerModel;

            // Reaching FinalizePlugin through this event is one of the two exit paths that run
            // PreFinalize.
            pluginManager.PreApplicationExit += PluginManager_PreApplicationExit;

            // Runs after the game fields above are set, so each device's effect availability is
            // computed for this game.
            foreach (var device in MotionPluginSettings.Devices)
            {
                device.UpdateEffectsAvailability();
            }
        }

        #region Motion compensation

        /// <summary>
        /// For every motion compensation filter, this registers properties named
        /// MotionCompensationComponent.&lt;Code&gt;.* and actions that toggle or step its values.
        /// Each action reports its new value through a message titled MC &lt;Code&gt;.
        /// </summary>
        private void AttachMC(PluginManager pluginManager)
        {
            // Names and codes are taken from the first device's filter list. The delegates
            // themselves go through CurrentDevice's active settings at call time, so they follow
            // device changes.
            var openXRSettings = MotionPluginSettings.Devices.First().GlobalMotionCompensationFilterSettings.OpenXRSettings;

            // Each filter is a function that picks one FilterItem out of a settings object, so the
            // same accessor works on any device's settings.
            foreach (Func<MotionCompensationFilterSettings, FilterItem> compensationComponent in openXRSettings.Filters)
            {
                // Each loop pass gets its own copy of the accessor, so every closure below is
                // bound to its own filter.
                var itemAccessor = compensationComponent;

                var component = itemAccessor(openXRSettings);

                // Resolved again on every call, so an action changes the filter in the settings
                // that are active at that moment.
                FilterItem item() => itemAccessor(MotionPluginSettings.CurrentDevice.GetActiveMotionCompensationFilterSettings());

                // One message per component is shared by all of its actions. The first argument
                // names the changed setting.
                var message = pluginManager.CreatePluginMessage($"MC {component.Code}");

                // Exposes the enabled flag, the target scale and the target smoothing, all read
                // live from the active settings.
                pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.Enabled", typeof(MotionPlugin), () => item().IsEnabled);
                pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.TargetScale", typeof(MotionPlugin), () => item().ExpectedGain);
                pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.TargetSmoothing", typeof(MotionPlugin), () => item().ExpectedSmoothing);

                pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.SpeedLimiterEnabled", typeof(MotionPlugin), () => item().ActuatorLag.IsEnabled);
                pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.SpeedLimiterMaxVelocity", typeof(MotionPlugin), () => item().ActuatorLag.MaxVelocity);
                pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.SpeedLimiterAcceleration", typeof(MotionPlugin), () => item().ActuatorLag.Acceleration);

                // Adds the step and clamps the sum. For example, (400, 1, 70, 400) gives 400, and
                // (1, -1, 1, 400) stays at 1.
                static double incDec(double value, double step, double min, double max) => (value + step).Clamp(min, max);


                // Flips the speed limiter, then reports On or Off.
                pluginManager.AddAction<MotionPlugin>(component.ActionNameSpeedLimiterToggleEnabled, (a, b) =>
                {
                    item().ActuatorLag.IsEnabled = !item().ActuatorLag.IsEnabled;
                    message.Trigger("s.limiter enabled", item().ActuatorLag.IsEnabled ? "On" : "Off");
                });

                pluginManager.AddAction<MotionPlugin>(component.ActionNameSpeedLimiterMaxVelocityIncrement, (a, b) =>
                {
                    // Increment clamps to 70..400 but decrement to 1..400. A value below 70
                    // therefore jumps to 70 on the first increment.
                    item().ActuatorLag.MaxVelocity = incDec(item().ActuatorLag.MaxVelocity, 1, 70, 400);
                    message.Trigger("s.limiter max velocity", item().ActuatorLag.MaxVelocity.ToString("0"));
                });

                pluginManager.AddAction<MotionPlugin>(component.ActionNameSpeedLimiterMaxVelocityDecrement, (a, b) =>
                {
                    item().ActuatorLag.MaxVelocity = incDec(item().ActuatorLag.MaxVelocity, -1, 1, 400);
                    message.Trigger("s.limiter max velocity", item().ActuatorLag.MaxVelocity.ToString("0"));
                });

                // Acceleration moves by 1 within 1..400 in both directions.
                pluginManager.AddAction<MotionPlugin>(component.ActionNameSpeedLimiterAccelerationIncrement, (a, b) =>
                {
                    item().ActuatorLag.Acceleration = incDec(item().ActuatorLag.Acceleration, 1, 1, 400);
                    message.Trigger("s.limiter acceleration", item().ActuatorLag.Acceleration.ToString("0"));
                });

                pluginManager.AddAction<MotionPlugin>(component.ActionNameSpeedLimiterAccelerationDecrement, (a, b) =>
                {
                    item().ActuatorLag.Acceleration = incDec(item().ActuatorLag.Acceleration, -1, 1, 400);
                    message.Trigger("s.limiter acceleration", item().ActuatorLag.Acceleration.ToString("0"));
                });

                /*Non sensor*/

                pluginManager.AddAction<MotionPlugin>(component.ActionNameToggleEnabled, (a, b) =>
                {
                    // Flips the filter itself, independently of its speed limiter.
                    item().IsEnabled = !item().IsEnabled;
                    message.Trigger("enabled", item().IsEnabled ? "On" : "Off");
                });

                pluginManager.AddAction<MotionPlugin>(component.ActionNameTargetScaleIncrement, (a, b) =>
                {
                    // The target scale is kept within 70..130 percent in steps of 1.
                    item().ExpectedGain = incDec(item().ExpectedGain, 1, 70, 130);
                    message.Trigger("target scale", item().ExpectedGain.ToString("0") + "%");
                });

                pluginManager.AddAction<MotionPlugin>(component.ActionNameTargetScaleDecrement, (a, b) =>
                {
                    item().ExpectedGain = incDec(item().ExpectedGain, -1, 70, 130);
                    message.Trigger("target scale", item().ExpectedGain.ToString("0") + "%");
                });

                pluginManager.AddAction<MotionPlugin>(component.ActionNameTargetSmoothingIncrement, (a, b) =>
                {
                    // Target smoothing moves by 1 within 0..100.
                    item().ExpectedSmoothing = incDec(item().ExpectedSmoothing, 1, 0, 100);
                    message.Trigger("target smoothing", item().ExpectedSmoothing.ToString("0") + "%");
                });

                pluginManager.AddAction<MotionPlugin>(component.ActionNameTargetSmoothingDecrement, (a, b) =>
                {
                    item().ExpectedSmoothing = incDec(item().ExpectedSmoothing, -1, 0, 100);
                    message.Trigger("target smoothing", item().ExpectedSmoothing.ToString("0") + "%");
                });

                // Components without a physical input get no sensor properties or sensor actions.
                if (component.HasPhysicalInput)
                {
                    /*With Sensor*/

                    pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.SensorEnabled", typeof(MotionPlugin), () => item().EnablePhysicalSensor);
                    pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.SensorMixValue", typeof(MotionPlugin), () => item().PhysicalFactor);
                    pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.SensorSmooothing", typeof(MotionPlugin), () => item().PhysicalSmoothing);
                    pluginManager.AttachDelegate($"MotionCompensationComponent.{component.Code}.SensorScale", typeof(MotionPlugin), () => item().PhysicalGain);

                    pluginManager.AddAction<MotionPlugin>(component.ActionNameSensorEnabledToggle, (a, b) =>
                    {
                        item().EnablePhysicalSensor = !item().EnablePhysicalSensor;
                        message.Trigger("sensor enabled", item().EnablePhysicalSensor ? "On" : "Off");
                    });

                    pluginManager.AddAction<MotionPlugin>(component.ActionNameSensorMixValueIncrement, (a, b) =>
                    {
                        // The sensor mix moves by 1 within 0..100 percent. Sensor smoothing below
                        // uses the same range.
                        item().PhysicalFactor = incDec(item().PhysicalFactor, 1, 0, 100);
                        message.Trigger("sensor mix", item().PhysicalFactor.ToString("0") + "%");
                    });

                    pluginManager.AddAction<MotionPlugin>(component.ActionNameSensorMixValueDecrement, (a, b) =>
                    {
                        item().PhysicalFactor = incDec(item().PhysicalFactor, -1, 0, 100);
                        message.Trigger("sensor mix", item().PhysicalFactor.ToString("0") + "%");
                    });

                    pluginManager.AddAction<MotionPlugin>(component.ActionNameSensorSmoothingIncrement, (a, b) =>
                    {
                        item().PhysicalSmoothing = incDec(item().PhysicalSmoothing, 1, 0, 100);
                        message.Trigger("sensor smoothing", item().PhysicalSmoothing.ToString("0") + "%");
                    });

                    pluginManager.AddAction<MotionPlugin>(component.ActionNameSensorSmoothingDecrement, (a, b) =>
                    {
                        item().PhysicalSmoothing = incDec(item().PhysicalSmoothing, -1, 0, 100);
                        message.Trigger("sensor smoothing", item().PhysicalSmoothing.ToString("0") + "%");
                    });

                    pluginManager.AddAction<MotionPlugin>(component.ActionNameSensorScaleIncrement, (a, b) =>
                    {
                        // The sensor scale uses the same 70..130 range and the same message label
                        // as the target scale.
                        item().PhysicalGain = incDec(item().PhysicalGain, 1, 70, 130);
                        message.Trigger("target scale", item().PhysicalGain.ToString("0") + "%");
                    });

                    pluginManager.AddAction<MotionPlugin>(component.ActionNameSensorScaleDecrement, (a, b) =>
                    {
                        item().PhysicalGain = incDec(item().PhysicalGain, -1, 70, 130);
                        message.Trigger("target scale", item().PhysicalGain.ToString("0") + "%");
                    });
                }

            }
        }

        #endregion

        #region Effects

        /// <summary>
        /// Called from every Init, so the effect properties are declared each time Init runs.
        /// </summary>
        private void AttachEffects(PluginManager pluginManager)
        {
            // default(GameFamily) is used only to list every effect type. The properties are
            // declared once here whatever game is running.
            foreach (var effectType in MotionDevice.GetEffectsTypes(default(GameFamily)).Select(i => i.Type))
            {
                DeclareEffect(pluginManager, effectType);
            }
        }

        /// <summary>
        /// Registers properties named by the effect type and actions that toggle, isolate and step
        /// gain or smoothing. Each action finds the effect in the current profile when it runs,
        /// does nothing when the effect is absent, and reports through one of four messages.
        /// </summary>
        private void DeclareEffect(PluginManager pluginManager, Type effectType)
        {
            // A throw-away instance, used only for its display name and to find which settings
            // interfaces its type has.
            var effect = Activator.CreateInstance(effectType) as IMotionEffect;
            // Message titles use this display name, while property and action names use the type
            // name.
            string displayName = effect.DisplayName;

            PluginMessage effectSmoothingChanged = pluginManager.AddPluginMessage(displayName + " smoothing");
            PluginMessage effectGainChanged = pluginManager.AddPluginMessage(displayName + " gain");
            PluginMessage effectStateChanged = pluginManager.AddPluginMessage(displayName + " state");
            PluginMessage effectIsolationChanged = pluginManager.AddPluginMessage(displayName + " isolation");

            // Resolved on every call, so it follows profile and device changes. It returns null
            // when the current profile has no effect of this type.
            IMotionEffect currentEffect() => MotionPluginSettings.CurrentDevice.CurrentProfile.Effects.FirstOrDefault(i => i.GetType() == effectType);

            // False when the current profile lacks the effect, or when it is not available on this
            // platform or for this game.
            this.AttachDelegate(effectType.Name + ".Available", () =>
            {
                var current = currentEffect();
                return current != null && current.IsAvailableOnCurrentPlatform && current.AvailableOnCurrentGame;
            });

            // With no matching effect, the flags read false and the gain reads null.
            this.AttachDelegate(effectType.Name + ".Enabled", () => currentEffect()?.SettingsBase?.IsEnabled ?? false);
            this.AttachDelegate(effectType.Name + ".IsIsolated", () => currentEffect()?.SettingsBase?.IsIsolated ?? false);
            this.AttachDelegate(effectType.Name + ".IsMuted", () => currentEffect()?.SettingsBase?.IsMutedByIsolatedEffect ?? false);
            this.AttachDelegate(effectType.Name + ".Gain", () => currentEffect()?.SettingsBase?.Gain);

            // Whether smoothing controls exist is decided once, from the sample instance's
            // settings type, not from the effect in the current profile.
            if (effect.SettingsBase is ISmoothingEffectSettings)
            {
                this.AttachDelegate(effectType.Name + ".Smoothing", () => (currentEffect()?.SettingsBase as ISmoothingEffectSettings)?.Smoothing);
            }

            // The washout properties read null when the effect has no washout settings.
            if (effect.SettingsBase is IWashoutEffectSettings)
            {
                this.AttachDelegate(effectType.Name + ".EnableWashout", () => (currentEffect()?.SettingsBase as IWashoutEffectSettings)?.WashoutSettings?.EnableWashout);
                this.AttachDelegate(effectType.Name + ".Washout", () => (currentEffect()?.SettingsBase as IWashoutEffectSettings)?.WashoutSettings?.CurrentWashout?.BaseWashout);
            }

            // Flips the enabled flag and reports On or Off. With no matching effect the action
            // does nothing and sends no message.
            this.AddAction<MotionPlugin>(effectType.Name + ".ToggleState", (p, e) =>
            {
                var current = currentEffect();
                if (current != null)
                {
                    current.SettingsBase.IsEnabled = !current.SettingsBase.IsEnabled;
                    TriggerEffectStateMessage(effectStateChanged, current);
                }
            });

            // Flips the isolation flag. The IsMuted property above reads the related
            // IsMutedByIsolatedEffect flag.
            this.AddAction<MotionPlugin>(effectType.Name + ".ToggleIsolated", (p, e) =>
            {
                var current = currentEffect();
                if (current != null)
                {
                    current.SettingsBase.IsIsolated = !current.SettingsBase.IsIsolated;
                    TriggerEffectIsolationMessage(effectIsolationChanged, current);
                }
            });

            this.AddAction<MotionPlugin>(effectType.Name + ".IncrementGain", (p, e) =>
            {
                var current = currentEffect();
                if (current != null)
                {
                    // The gain is rounded after each step and kept within 0..100. For example, 97
                    // + a step of 5 = 102, which becomes 100.
                    current.SettingsBase.Gain = Math.Round(current.SettingsBase.Gain + MotionPluginSettings.GainSteps).Clamp(0, 100);
                    TriggerEffectGainMessage(effectGainChanged, current);
                }
            });

            this.AddAction<MotionPlugin>(effectType.Name + ".DecrementGain", (p, e) =>
            {
                var current = currentEffect();
                if (current != null)
                {
                    // Rounding happens before clamping. For example, 42.6 - 5 = 37.6 rounds to 38,
                    // and 3 - 5 = -2 becomes 0.
                    current.SettingsBase.Gain = Math.Round(current.SettingsBase.Gain - MotionPluginSettings.GainSteps).Clamp(0, 100);
                    TriggerEffectGainMessage(effectGainChanged, current);
                }
            });

            if (effect.SettingsBase is ISmoothingEffectSettings)
            {
                this.AddAction<MotionPlugin>(effectType.Name + ".IncrementSmoothing", (p, e) =>
                {
                    var current = currentEffect();
                    if (current != null)
                    {
                        var smoothingSettings = current.SettingsBase as ISmoothingEffectSettings;
                        // Same round-then-clamp rule, stepping by SmoothingSteps within 0..100.
                        smoothingSettings.Smoothing = Math.Round(smoothingSettings.Smoothing + MotionPluginSettings.SmoothingSteps).Clamp(0, 100);
                        TriggerEffectSmoothingMessage(effectSmoothingChanged, current);
                    }
                });

                this.AddAction<MotionPlugin>(effectType.Name + ".DecrementSmoothing", (p, e) =>
                {
                    var current = currentEffect();
                    if (current != null)
                    {
                        var smoothingSettings = current.SettingsBase as ISmoothingEffectSettings;
                        smoothingSettings.Smoothing = Math.Round(smoothingSettings.Smoothing - MotionPluginSettings.SmoothingSteps).Clamp(0, 100);
                        TriggerEffectSmoothingMessage(effectSmoothingChanged, current);
                    }
                });
            }
        }

        /// <summary>
        /// Sends the gain as whole-number text along with its value on a 0..100 scale.
        /// </summary>
        internal static void TriggerEffectGainMessage(PluginMessage message, IMotionEffect effect)
        {
            message.Trigger(effect.SettingsBase.Gain.ToString("0"), effect.SettingsBase.Gain, 0, 100);
        }

        /// <summary>
        /// Expects effect settings that include smoothing. Only the smoothing actions call it, and
        /// those exist only for such effects.
        /// </summary>
        internal static void TriggerEffectSmoothingMessage(PluginMessage message, IMotionEffect effect)
        {
            var smoothingSettings = effect.SettingsBase as ISmoothingEffectSettings;
            message.Trigger(smoothingSettings.Smoothing.ToString("0"), smoothingSettings.Smoothing, 0, 100);
        }

        /// <summary>
        /// Reports the enabled flag as On or Off.
        /// </summary>
        internal static void TriggerEffectStateMessage(PluginMessage message, IMotionEffect effect)
        {
            message.Trigger(effect.SettingsBase.IsEnabled ? "On" : "Off");
        }

        internal static void TriggerEffectIsolationMessage(PluginMessage message, IMotionEffect effect)
        {
            message.Trigger(effect.SettingsBase.IsIsolated ? "On" : "Off");
        }

        #endregion

        #region YawVR

        /// <summary>
        /// Each temperature reads 0 when no started, enabled output of that type is attached.
        /// </summary>
        private void AttachYawVRTemps(PluginManager pluginManager)
        {
            this.AttachDelegate("YawVR.TemperatureRoll", () => GetYawVROutput()?.RollTemp ?? 0);
            this.AttachDelegate("YawVR.TemperaturePitch", () => GetYawVROutput()?.PitchTemp ?? 0);
            this.AttachDelegate("YawVR.TemperatureYaw", () => GetYawVROutput()?.YawTemp ?? 0);
            this.AttachDelegate("YawVR.TemperatureMax", () => GetYawVROutput()?.MaxTemp ?? 0);
        }

        /// <summary>
        /// Returns the first aggregated output that is a YawVROutput, is enabled and is started,
        /// and null when none matches or any link in the chain is missing.
        /// </summary>
        private YawVROutput GetYawVROutput()
        {
            return MotionPluginSettings?.CurrentDevice?.Output?.AggregatedOutputs?
                .FirstOrDefault(i => i.Output is YawVROutput && i?.IsEnabled == true && (i.Output?.IsStarted ?? false))?.Output as YawVROutput;
        }

        #endregion

        #region Gains

        /// <summary>
        /// Registers gain controls for each motion category and target pair.
        /// </summary>
        private void AttachPrimaryGains(PluginManager pluginManager)
        {
            //Primary (can ba active platform or passive synced)
            AttachGlobalGainControls(pluginManager, "Global.MotionOrientations", MotionCategory.MotionGlobal, MotionTarget.Primary);
            AttachGlobalGainControls(pluginManager, "Global.PrimaryPlatform", MotionCategory.MotionPrimaryPlatform, MotionTarget.Primary);

            // The secondary platform reuses the primary platform category with the Secondary
            // target.
            AttachGlobalGainControls(pluginManager, "Global.SecondaryPlatform", MotionCategory.MotionPrimaryPlatform, MotionTarget.Secondary);

            //On 'Extra' GEOMETRY (small secondary geometries)
            AttachGlobalGainControls(pluginManager, "Global.Sway", MotionCategory.MotionExtraAxisSway, MotionTarget.Primary);
            AttachGlobalGainControls(pluginManager, "Global.Surge", MotionCategory.MotionExtraAxisSurge, MotionTarget.Primary);
            AttachGlobalGainControls(pluginManager, "Global.SurgeSecondary", MotionCategory.MotionExtraAxisSurgeSecondary, MotionTarget.Primary);
            AttachGlobalGainControls(pluginManager, "Global.Heave", MotionCategory.MotionExtraAxisHeave, MotionTarget.Primary);

            AttachGlobalGainControls(pluginManager, "Global.Haptics", MotionCategory.Haptic, MotionTarget.Primary);
            AttachGlobalGainControls(pluginManager, "Global.BeltTensioner", MotionCategory.BeltTensioner, MotionTarget.Primary);
            AttachGlobalGainControls(pluginManager, "Global.TractionLoss", MotionCategory.MotionExtraAxisTractionLoss, MotionTarget.Primary);
        }

        /// <summary>
        /// Registers a &lt;name&gt;.Gain property, increment and decrement actions that step by
        /// GainSteps, and a &lt;name&gt; gain message on a 0..100 scale.
        /// </summary>
        private void AttachGlobalGainControls(PluginManager pm, string name, MotionCategory category, MotionTarget motionTarget)
        {
            this.AttachDelegate(name + ".Gain", () => GetGainValue(category, motionTarget));

            PluginMessage message = pm.AddPluginMessage(name + " gain");

            this.AddAction<MotionPlugin>(name + ".IncrementGain", (p, e) =>
            {
                // With no profile settings or no gain entry, GetGain returns null and the step is
                // skipped.
                GetGain(category, motionTarget)?.Increment(MotionPluginSettings.GainSteps);
                // The gain is read again after the step, so the message shows the new value. It
                // shows 0 when the profile has no settings.
                message.Trigger(GetGainValue(category, motionTarget).ToString("0"), GetGainValue(category, motionTarget), 0, 100);
            });

            this.AddAction<MotionPlugin>(name + ".DecrementGain", (p, e) =>
            {
                GetGain(category, motionTarget)?.Decrement(MotionPluginSettings.GainSteps);
                message.Trigger(GetGainValue(category, motionTarget).ToString("0"), GetGainValue(category, motionTarget), 0, 100);
            });
        }

        #endregion

        #region Motion presets

        /// <summary>
        /// Exposes the active preset's name and actions that cycle through the presets, each
        /// reporting the new preset in a message.
        /// </summary>
        private void AttachMotionProfilePresets(PluginManager pluginManager)
        {
            this.AttachDelegate("Global.ActiveProfilePreset",
                () => MotionPluginSettings.CurrentDevice.CurrentProfile.ActivePreset?.Name);

            PluginMessage motionMotionPresetChanged = pluginManager.AddPluginMessage("Motion profile preset");

            void triggerMotionPresetEvents()
            {
                // The message falls back to Default preset when no preset is active, while the
                // property reads null in that case.
                motionMotionPresetChanged.Trigger(MotionPluginSettings.CurrentDevice.CurrentProfile.ActivePreset?.Name ?? "Default preset");
            }

            this.AddAction<MotionPlugin>("Global.NextProfilePreset", (p, e) =>
            {
                // Cycles through the visible presets only, wrapping at either end.
                MotionPluginSettings.CurrentDevice.CurrentProfile.ActivePreset = MotionPluginSettings.CurrentDevice.CurrentProfile.VisiblePresets.ToList().NextCycleOrFirst(MotionPluginSettings.CurrentDevice.CurrentProfile.ActivePreset);
                triggerMotionPresetEvents();
            });

            this.AddAction<MotionPlugin>("Global.PreviousProfilePreset", (p, e) =>
            {
                // The reverse of the next action: it steps back through the visible presets and
                // wraps to the last one.
                MotionPluginSettings.CurrentDevice.CurrentProfile.ActivePreset = MotionPluginSettings.CurrentDevice.CurrentProfile.VisiblePresets.ToList().PreviousCycleOrLast(MotionPluginSettings.CurrentDevice.CurrentProfile.ActivePreset);
                triggerMotionPresetEvents();
            });
        }

        #endregion

        #region Track profile 

        /// <summary>
        /// Registers the record marking action, the profiler toggle and the profiler and pitch
        /// properties.
        /// </summary>
        private void AttachTrackProfiler(PluginManager pluginManager)
        {
            PluginMessage keepRecord = pluginManager.AddPluginMessage("Motion telemetry");

            // Sets Keep, which reaches the recorder on the next live frame. If the car is off
            // track, the next frame that is not live resets Keep to false before any recorder
            // exists, so the mark is lost.
            this.AddAction<MotionPlugin>("Recording.MarkMotionTelemetryRecord", (p, e) =>
            {
                Keep = true;
                keepRecord?.Trigger("Record marked");
            });

            PluginMessage motionTrackProfilerStatusChanged = pluginManager.AddPluginMessage("Track profiler status");

            void triggerTrackProfilerStatusEvents()
            {
                motionTrackProfilerStatusChanged.Trigger(MotionPluginSettings.EnableTrackProfiler ? "On" : "Off");
            }

            // Flips the toggle that decides whether UpdatePitchData looks up track pitch, then
            // reports On or Off.
            this.AddAction<MotionPlugin>("Global.ToggleTrackProfiler", (p, e) =>
            {
                MotionPluginSettings.EnableTrackProfiler = !MotionPluginSettings.EnableTrackProfiler;

                triggerTrackProfilerStatusEvents();
            });

            // These read the profiler and aggregator state at the moment the value is requested.
            this.AttachDelegate("Global.TrackProfiler.CurrentLapValidForProfiling",
                  () => trackProfiler.CurrentLapValid);

            this.AttachDelegate("Global.TrackProfiler.TrackRecordsCount",
              () => TrackProfileAggregator.LoadedRecords);

            // The pitch properties read null after any frame that is not live, because PitchData
            // is then cleared.
            this.AttachDelegate("Global.TrackProfiler.MaxPitch",
             () => PitchData?.MaxPitch);

            this.AttachDelegate("Global.TrackProfiler.CurrentPositionTrackPitch",
          () => PitchData?.CurrentPitch);

            this.AttachDelegate("Global.TrackProfiler.IsClosedTrack",
          () => PitchData?.IsClosed);

            this.AttachDelegate("Global.TrackProfiler.MinPitch",
              () => PitchData?.MinPitch);

            // The smoothed values are the two 2000 ms averages that also feed MaxIncomingPitch and
            // MinIncomingPitch.
            this.AttachDelegate("Global.TrackProfiler.SmoothedMaxPitch",
              () => tmoMax?.CurrentAverage);

            this.AttachDelegate("Global.TrackProfiler.SmoothedMinPitch",
              () => tmoMin?.CurrentAverage);
        }

        #endregion

        #region Crash filter sound feedback

        /// <summary>
        /// Flips the current device's crash detection sound and reports On or Off.
        /// </summary>
        private void AttachToggleCrashFilterSoundFeedback(PluginManager pluginManager)
        {
            PluginMessage audibleCrashNotification = pluginManager.AddPluginMessage("Crash sound feedback");

            void triggerCrashSoundFeedbackEvents()
            {
                audibleCrashNotification.Trigger(MotionPluginSettings.CurrentDevice.CrashDetectionSound ? "On" : "Off");
            }

            this.AddAction<MotionPlugin>("Filters.ToggleCrashFilterSoundFeedback", (p, e) =>
            {
                MotionPluginSettings.CurrentDevice.CrashDetectionSound = !MotionPluginSettings.CurrentDevice.CrashDetectionSound;
                triggerCrashSoundFeedbackEvents();
            });
        }

        #endregion

        #region Quick test

        /// <summary>
        /// Each toggle acts only when the device is enabled and not busy. Otherwise it is ignored
        /// and no message is sent.
        /// </summary>
        private void AttachQuickTest()
        {
            this.AddAction<MotionPlugin>("QuickTest.ToggleRollTest", (p, e) =>
            {
                if (!MotionPluginSettings.CurrentDevice.IsBusy && MotionPluginSettings.CurrentDevice.IsEnabled)
                {
                    MotionPluginSettings.CurrentDevice.QuickMotionTest.RollEnabled = !MotionPluginSettings.CurrentDevice.QuickMotionTest.RollEnabled;
                }
            });

            this.AddAction<MotionPlugin>("QuickTest.TogglePitchTest", (p, e) =>
            {
                if (!MotionPluginSettings.CurrentDevice.IsBusy && MotionPluginSettings.CurrentDevice.IsEnabled)
                {
                    MotionPluginSettings.CurrentDevice.QuickMotionTest.PitchEnabled = !MotionPluginSettings.CurrentDevice.QuickMotionTest.PitchEnabled;
                }
            });
        }

        #endregion

        #region toggle motion states 

        /// <summary>
        /// Registers the enable, disable, toggle and suspend actions with their state messages,
        /// plus the sensor calibration action.
        /// </summary>
        private void AttachMotionStates(PluginManager pluginManager)
        {
            PluginMessage motionMotionStateChanged = pluginManager.AddPluginMessage("Motion state");

            PluginMessage sensorCalibration = pluginManager.AddPluginMessage("Motion sensor");

            void triggerMotionStateEvents(bool state)
            {
                motionMotionStateChanged.Trigger(state ? "On" : "Off");
            }

            // An enabled device reports Suspended or Live, and a disabled one reports Off.
            void triggerIsSuspendedEvents()
            {
                if (MotionPluginSettings.CurrentDevice.IsEnabled)
                {
                    motionMotionStateChanged.Trigger(MotionPluginSettings.CurrentDevice.IsSuspended ? "Suspended" : "Live");
                }
                else
                {
                    motionMotionStateChanged.Trigger("Off");
                }
            }

            // Does nothing while the device is busy. Otherwise it enables a disabled device or
            // disables an enabled one.
            this.AddAction<MotionPlugin>("Global.ToggleMotionEnabled", (p, e) =>
            {
                if (!MotionPluginSettings.CurrentDevice.IsBusy)
                {
                    if (!MotionPluginSettings.CurrentDevice.IsEnabled)
                    {
                        // The enable and disable calls are queued on the UI dispatcher, and the
                        // message fires at once. "On" or "Off" is reported before the device has
                        // actually changed state.
                        Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            await MotionPluginSettings.CurrentDevice.Enable();
                        });

                        triggerMotionStateEvents(true);
                    }
                    else
                    {
                        Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            await MotionPluginSettings.CurrentDevice.Disable();
                        });
                        triggerMotionStateEvents(false);
                    }
                }
            });

            // Acts only when the device is enabled and not busy, so a second press while disabled
            // sends no message.
            this.AddAction<MotionPlugin>("Global.DisableMotion", (p, e) =>
            {
                if (!MotionPluginSettings.CurrentDevice.IsBusy && MotionPluginSettings.CurrentDevice.IsEnabled)
                {
                    Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        await MotionPluginSettings.CurrentDevice.Disable();
                    });

                    triggerMotionStateEvents(false);
                }
            });

            // Acts only when the device is disabled and not busy.
            this.AddAction<MotionPlugin>("Global.EnableMotion", (p, e) =>
            {
                if (!MotionPluginSettings.CurrentDevice.IsBusy && !MotionPluginSettings.CurrentDevice.IsEnabled)
                {
                    Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        await MotionPluginSettings.CurrentDevice.Enable();
                    });

                    triggerMotionStateEvents(true);
                }

            });


            this.AddAction<MotionPlugin>("Global.SuspendMotion", (p, e) =>
            {
                // Suspend only toggles. The message reports "Off" instead of Live or Suspended
                // while the device is disabled.
                MotionPluginSettings.CurrentDevice.SetIsSuspended(!MotionPluginSettings.CurrentDevice.IsSuspended);
                triggerIsSuspendedEvents();
            });


            // The message shows whether calibration started, based on the value
            // TriggerCalibrateSensor returns.
            this.AddAction<MotionPlugin>("Global.CalibratePhysicalSensor", (p, e) =>
            {
                if (MotionPluginSettings.CurrentDevice.TriggerCalibrateSensor())
                {
                    sensorCalibration?.Trigger("Calibrating...");
                }
                else
                {
                    sensorCalibration?.Trigger("Sensor or platform not active...");
                }
            });
        }

        #endregion

        #region Beltensioner

        /// <summary>
        /// Registers the KeepParked property and actions that force, release or flip the belt
        /// tensioner's park state.
        /// </summary>
        private void AttachBeltTensionerKeepParked(PluginManager pluginManager)
        {
            PluginMessage motionBeltParkChanged = pluginManager.AddPluginMessage("Belt tensioner");

            void triggerBeltParkedStateMessage()
            {
                motionBeltParkChanged.Trigger(MotionPluginSettings.CurrentDevice.BeltAxis.Settings.KeepParked ? "Force park" : "Active");
            }

            // Reads null when the current device has no belt axis.
            this.AttachDelegate("Global.BeltTensioner.KeepParked",
           () => MotionPluginSettings.CurrentDevice.BeltAxis?.Settings?.KeepParked);

            // Each of these actions does nothing and sends no message when there is no belt axis.
            this.AddAction<MotionPlugin>("Global.BeltTensioner.SetKeepParked", (p, e) =>
            {
                if (MotionPluginSettings.CurrentDevice.BeltAxis != null)
                {
                    MotionPluginSettings.CurrentDevice.BeltAxis.Settings.KeepParked = true;
                    triggerBeltParkedStateMessage();
                }
            });

            this.AddAction<MotionPlugin>("Global.BeltTensioner.DisableKeepParked", (p, e) =>
            {
                if (MotionPluginSettings.CurrentDevice.BeltAxis != null)
                {
                    MotionPluginSettings.CurrentDevice.BeltAxis.Settings.KeepParked = false;
                    triggerBeltParkedStateMessage();
                }
            });

            this.AddAction<MotionPlugin>("Global.BeltTensioner.ToggleKeepParked", (p, e) =>
            {
                if (MotionPluginSettings.CurrentDevice.BeltAxis != null)
                {
                    MotionPluginSettings.CurrentDevice.BeltAxis.Settings.KeepParked = !MotionPluginSettings.CurrentDevice.BeltAxis.Settings.KeepParked;
                    triggerBeltParkedStateMessage();
                }
            });
        }

        /// <summary>
        /// Exposes the belt tensioner's centre offset and actions that step it or reset it through
        /// the axis's own methods.
        /// </summary>
        private void AttachBeltTensionerOffset(PluginManager pluginManager)
        {
            PluginMessage motionBeltTensionerOffsetChanged = pluginManager.AddPluginMessage("Belt tensioner offset");

            void triggerBeltTensionerOffsetChangedMessage()
            {
                // The bar value is moved into 0..2×range. For example, an offset of -10 with a
                // range of 50 gives 40 on a 0..100 scale.
                motionBeltTensionerOffsetChanged.Trigger(
                   (MotionPluginSettings.CurrentDevice.BeltAxis.Settings.CenterOffset >= 0 ? "+ " : "- ") +
                   Math.Abs(MotionPluginSettings.CurrentDevice.BeltAxis.Settings.CenterOffset).ToString("0") + "%",
                   MotionPluginSettings.CurrentDevice.BeltAxis.Settings.CenterOffset + MotionPluginSettings.CurrentDevice.BeltAxis.Settings.OffsetRange,
                   0,
                   MotionPluginSettings.CurrentDevice.BeltAxis.Settings.OffsetRange * 2);
            }

            this.AttachDelegate("Global.BeltTensioner.Offset",
           () => MotionPluginSettings.CurrentDevice.BeltAxis?.Settings?.CenterOffset);

            this.AddAction<MotionPlugin>("Global.BeltTensioner.DecrementOffset", (p, e) =>
            {
                if (MotionPluginSettings.CurrentDevice.BeltAxis != null)
                {
                    // The axis performs the step. The message then reports the resulting offset.
                    MotionPluginSettings.CurrentDevice.BeltAxis.DecreaseOffset();
                    triggerBeltTensionerOffsetChangedMessage();
                }
            });

            this.AddAction<MotionPlugin>("Global.BeltTensioner.IncrementOffset", (p, e) =>
            {
                if (MotionPluginSettings.CurrentDevice.BeltAxis != null)
                {
                    MotionPluginSettings.CurrentDevice.BeltAxis.IncreaseOffset();
                    triggerBeltTensionerOffsetChangedMessage();
                }
            });

            this.AddAction<MotionPlugin>("Global.BeltTensioner.ResetOffset", (p, e) =>
            {
                if (MotionPluginSettings.CurrentDevice.BeltAxis != null)
                {
                    MotionPluginSettings.CurrentDevice.BeltAxis.ResetOffset();
                    triggerBeltTensionerOffsetChangedMessage();
                }
            });
        }

        #endregion

        #region Detail amplifier

        /// <summary>
        /// Controls the profile's fine booster: a toggle, gain stepping through its own methods,
        /// and messages.
        /// </summary>
        private void AttachDetailAmplifier(PluginManager pluginManager)
        {
            PluginMessage motionFineDetailsEnabledChanged = pluginManager.AddPluginMessage("Motion fine details amplifier");

            PluginMessage motionFineDetailsGainChanged = pluginManager.AddPluginMessage("Motion fine details amplifier gain");

            void triggerMotionFineDetailsEnabledEvents()
            {
                motionFineDetailsEnabledChanged.Trigger(MotionPluginSettings.CurrentDevice.CurrentProfile.FineBoosterSettings.IsEnabled ? "On" : "Off");
            }

            void triggerMotionFineDetailsGainChanged()
            {
                // The gain message uses a 0..200 scale, unlike the 0..100 scale of the other gain
                // messages.
                motionFineDetailsGainChanged.Trigger(MotionPluginSettings.CurrentDevice.CurrentProfile.FineBoosterSettings.Gain.ToString("0"),
                MotionPluginSettings.CurrentDevice.CurrentProfile.FineBoosterSettings.Gain, 0, 200);
            }

            this.AttachDelegate("Global.MotionDetailAmplifier.Enabled",
            () => MotionPluginSettings.CurrentDevice.CurrentProfile.FineBoosterSettings.IsEnabled);

            this.AttachDelegate("Global.MotionDetailAmplifier.Gain",
            () => MotionPluginSettings.CurrentDevice.CurrentProfile.FineBoosterSettings.Gain);

            this.AddAction<MotionPlugin>("Global.MotionDetailAmplifier.Toggle", (p, e) =>
            {
                MotionPluginSettings.CurrentDevice.CurrentProfile.FineBoosterSettings.IsEnabled = !MotionPluginSettings.CurrentDevice.CurrentProfile.FineBoosterSettings.IsEnabled;
                triggerMotionFineDetailsEnabledEvents();
            });

            this.AddAction<MotionPlugin>("Global.MotionDetailAmplifier.IncrementGain", (p, e) =>
            {
                MotionPluginSettings.CurrentDevice.CurrentProfile.FineBoosterSettings.IncrementGain();
                triggerMotionFineDetailsGainChanged();
            });

            this.AddAction<MotionPlugin>("Global.MotionDetailAmplifier.DecrementGain", (p, e) =>
            {
                MotionPluginSettings.CurrentDevice.CurrentProfile.FineBoosterSettings.DecrementGain();
                triggerMotionFineDetailsGainChanged();
            });
        }

        #endregion

        #region GlobalSmoothing

        /// <summary>
        /// Exposes the profile's global smoothing and actions that step it.
        /// </summary>
        private void AttachGlobalSmoothing(PluginManager pluginManager)
        {
            PluginMessage smoothingGainChanged = pluginManager.AddPluginMessage("Global Motion smoothing");

            void triggerGlobalSMoothingChanged()
            {
                smoothingGainChanged.Trigger(MotionPluginSettings.CurrentDevice.CurrentProfile.ProfileSettings.GlobalSmoothing.ToString("0"),
                MotionPluginSettings.CurrentDevice.CurrentProfile.ProfileSettings.GlobalSmoothing, 0, 100);
            }

            this.AttachDelegate("Global.GlobalMotionSmoothing",
            () => MotionPluginSettings.CurrentDevice.CurrentProfile.ProfileSettings.GlobalSmoothing);

            this.AddAction<MotionPlugin>("Global.GlobalMotionSmoothing.Increment", (p, e) =>
            {
                // Global smoothing moves in fixed steps of 1 within 0..100, not by SmoothingSteps.
                MotionPluginSettings.CurrentDevice.CurrentProfile.ProfileSettings.GlobalSmoothing = (MotionPluginSettings.CurrentDevice.CurrentProfile.ProfileSettings.GlobalSmoothing + 1).Clamp(0, 100);
                triggerGlobalSMoothingChanged();
            });

            this.AddAction<MotionPlugin>("Global.GlobalMotionSmoothing.Decrement", (p, e) =>
            {
                MotionPluginSettings.CurrentDevice.CurrentProfile.ProfileSettings.GlobalSmoothing = (MotionPluginSettings.CurrentDevice.CurrentProfile.ProfileSettings.GlobalSmoothing - 1).Clamp(0, 100);
                triggerGlobalSMoothingChanged();
            });
        }

        #endregion

        /// <summary>
        /// Copies the licence manager's state into the settings for DataUpdate and the UI. For
        /// example, a motion licence without a base licence sets BaseLicenceMissing; with both
        /// licences, neither missing flag is set.
        /// </summary>
        private void UpdateLicenceInfos()
        {
            MotionPluginSettings.HasActiveMotionLicence = GlobalLicenseManager.HasActiveMotionLicence();
            MotionPluginSettings.HasMotionAddonLicence = GlobalLicenseManager.HasMotionLicence();
            MotionPluginSettings.HasBaseLicence = GlobalLicenseManager.HasBaseLicense;
            MotionPluginSettings.BaseLicenceMissing = GlobalLicenseManager.HasMotionLicence() && !GlobalLicenseManager.HasBaseLicense;
            MotionPluginSettings.MotionLicenceMissing = !GlobalLicenseManager.HasMotionLicence() && GlobalLicenseManager.HasBaseLicense;
            // The remaining trial time is read twice, once for display and once for the expired
            // flag.
            MotionPluginSettings.MotionTrialRemainingTime = GlobalLicenseManager.MotionTrialRemainingTime();
            // Zero or negative remaining time counts as expired.
            MotionPluginSettings.MotionTrialExpired = GlobalLicenseManager.MotionTrialRemainingTime() <= TimeSpan.Zero;
        }

        /// <summary>
        /// The handler Init subscribes to the host's PreApplicationExit event.
        /// </summary>
        private void PluginManager_PreApplicationExit(object sender, EventArgs e)
        {
            FinalizePlugin();
        }

        #endregion

        #region permanent data cleanup

        void ClearObsoleteRecords()
        {
            // Runs on a background thread so that disk cleanup does not hold up Init.
            Task.Run(() => ClearObsoleteRecordsInternal());
        }

        /// <summary>
        /// Walks MotionRecords/&lt;game&gt;/&lt;track&gt;/&lt;layout&gt;. It deletes
        /// timestamp-named files older than MotionRecordsKeepDays unless a .keep sidecar exists,
        /// then removes the layout, track and game folders that end up empty. An error on one game
        /// skips the rest of that game.
        /// </summary>
        void ClearObsoleteRecordsInternal()
        {
            foreach (var game in Configuration.Games)
            {
                try
                {
                    // The game code is passed through CleanFileName before it is used as a folder
                    // name.
                    var gameDir = "PluginsData\\MotionRecords\\" + FileOP.CleanFileName(game.Code);

                    if (Directory.Exists(gameDir))
                    {
                        /*Iterate through track dir*/
                        foreach (var trackdir in Directory.GetDirectories(gameDir))
                        {
                            /*Iterate through layout directiors*/
                            foreach (var layoutDir in Directory.GetDirectories(trackdir))
                            {
                                // Each file is wrapped in its own try, so one locked or bad file
                                // does not stop the rest of the layout.
                                foreach (var filename in Directory.GetFiles(layoutDir))
                                {
                                    try
                                    {
                                        // A sidecar file named after the record with .keep
                                        // appended protects the record from age-based deletion.
                                        var kept = File.Exists(filename + ".keep");

                                        if (!kept)
                                        {
                                            // Only files whose name stem matches the timestamp
                                            // pattern exactly are candidates. A stem such as notes
                                            // fails to parse, and that file is left alone.
                                            if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(filename), "yyyy_MM_dd__HH_mm_ss_fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime))
                                            {
                                                // The age is measured against local time. With a
                                                // limit of 30 days, a record stamped 31 days ago is
                                                // deleted and one stamped 29 days ago stays.
                                                if (dateTime.AddDays(MotionPluginSettings.MotionRecordsKeepDays) < DateTime.Now)
                                                {
                                                    File.Delete(filename);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }

                                //try delete empty layout dir
                                DeleteDirIfEmpty(layoutDir);
                            }

                            //try delete empty track dir
                            DeleteDirIfEmpty(trackdir);
                        }

                        //try delete empty game dir
                        DeleteDirIfEmpty(gameDir);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Any IO error is swallowed, so a folder that cannot be listed or removed is simply left
        /// in place.
        /// </summary>
        private static void DeleteDirIfEmpty(string trackdir)
        {
            try
            {
                // Subfolders count as entries, so a folder is removed only once it has no files
                // and no subfolders. The layout, track, game order lets a chain empty out in one
                // pass.
                bool isTrackDirEmpty = !Directory.GetFileSystemEntries(trackdir).Any();

                if (isTrackDirEmpty)
                {
                    Directory.Delete(trackdir);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region private code

        /// <summary>
        /// Refreshes the worker's UI data at the timer's rate.
        /// </summary>
        private void UITimer_Tick(object sender, EventArgs e)
        {
            motionWorker.UpdateUIData();
        }

        /// <summary>
        /// The serial scanner calls this before it uses a port. Setting PortIsBusy with a reason
        /// marks ports claimed by any device's output or by an enabled WitMotionManager.
        /// </summary>
        private void CanBeScanned(object sender, SerialDashController.ScanArgs e)
        {
            // Port names are compared case-insensitively against every device's reserved ports, so
            // the serial scanner skips them.
            if (MotionPluginSettings.Devices.SelectMany(i => i.Output?.GetReservedSerialPorts() ?? new List<string>()).Select(i => i.ToUpper()).ToList().Contains(e.ComPort.ToUpper()))
            {
                e.BusyReason = "Motion plugin";
                e.PortIsBusy = true;
            }

            // A second check runs after the first, so for a port claimed by both, the WitMotion
            // reason wins.
            if (MotionPluginSettings.Devices.Where(i => i.WitMotionManager.IsEnabled).Select(i => i.WitMotionManager?.SerialPort).Select(i => (i ?? "").ToUpper()).ToList().Contains(e.ComPort.ToUpper()))
            {
                e.BusyReason = "Motion plugin, WitMotion sensor";
                e.PortIsBusy = true;
            }
        }

        /// <summary>
        /// Hands the host the settings' GearInput object as the plugin's single dynamic button
        /// action.
        /// </summary>
        public IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            // Only the gear input is exposed as a dynamic button action.
            yield return MotionPluginSettings.GearInput;
        }

        /// <summary>
        /// Only the aggregator is refreshed. The profiler's points for the current lap and the
        /// smoothed pitch averages are not touched here.
        /// </summary>
        internal void ResetCurrentTrackProfile()
        {
            // Refreshes the aggregator so that newly recorded profiles are used for pitch lookups.
            TrackProfileAggregator.Update();
        }

        #endregion
    }
}
