/*
 * Turns the sound playing on the default output device into haptic motion. A shared loopback
 * capture fills a buffer of low-pass filtered samples, and each motion update reads the sample
 * matching the time elapsed since that buffer arrived, then spreads it over the enabled outputs.
 * The capture, its filters and the latest buffer are static, so all instances share one recorder.
 * It is created lazily on a motion update, with at most one attempt every 3 seconds, and closed
 * when recording stops, when the default device changes, or after 5 seconds without a motion
 * update. ScaleFollower moves a value toward a target with bounded acceleration and speed, and
 * DynamicRangeCompressionHelper uses one to widen input ranges gradually toward 1.1 times a moving
 * average of the input.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using log4net.Plugin;
using NAudio.CoreAudioApi;
using NAudio.Dsp;
using NAudio.Wave;
using Newtonsoft.Json;
using SimHub.Motion;
using SimHub.Plugins.Audio;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    /// <summary>
    /// Each motion update yields components for each active child output, all driven from the same
    /// four-value sample array.
    /// </summary>
    public class AudioEffect : MotionEffectBase<AudioEffectSettings>
    {
        static double[] values;
        /// <summary>
        /// Guards creation, replacement and stopping of waveIn across the motion thread, the
        /// device-change task and Close.
        /// </summary>
        static object allocationLock = new object();
        /// <summary>
        /// Shared capture; null means no capture is running, and the next motion update may try to
        /// create one.
        /// </summary>
        static WasapiCapture waveIn;
        static double timeRecording = 0;

        /// <summary>
        /// Defaults are set on the Settings object from the base class: correction curve on with
        /// gamma 1.4, gain 70 and max output range 3.
        /// </summary>
        public AudioEffect()
        {
            Settings.CorrectionCurve.IsEnabled = true;
            Settings.CorrectionCurve.GammaFilter.GammaValue = 1.4;
            Settings.Gain = 70;
            
            Settings.MaxOutputRange = 3;
        }

        protected override void InitSettings(AudioEffectSettings initializedSettings)
        {
        }

        public override string InformationText
        {
            get
            {
                return "SimHub will automatically use your default sound card to record the sound when enabled";
            }
        }
        public override string AxisIcon { get { return "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png"; } }

        public override string Name { get { return "Audio to haptics"; } }
        public override string Description { get { return "Transforms live audio to left and right haptics"; } }

        public override MotionCategory MotionCategory { get { return MotionCategory.Haptic; } }
        /// <summary>
        /// The cutoff is formatted with no decimals, so 120.6 shows as "Up to 121hz".
        /// </summary>
        public override string RangeLabel { get { return "Up to " + Settings.LowPassFrequency.ToString("0") + "hz"; } }
        public override string Icon { get { return "/SimHub.Plugins.Motion;component/Ressources/SoundExtractor.png"; } }

        /// <summary>
        /// A new control is built on each access and bound to this instance.
        /// </summary>
        public override Control SettingsControl
        {
            get
            {
                return new AudioEffectUI()
                {
                    AudioEffect = this
                };
            }
        }

        /// <summary>
        /// The four outputs are created once per instance and reused by ChildOutputs, Upgrade and
        /// GetMotionComponentsCore, so their settings and attached geometry persist between calls.
        /// </summary>
        readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, g => g.GetCapabilityCornerHaptic());
        readonly ChildOutput secondaryHeaveChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, g => g.GetCapabilityCornerHaptic());
        readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, 5, g => g.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));
        readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, g => g.GetCapabilityBeltSingleOrDual());

        /// <summary>
        /// Returns a new list on each call, always over the same four output objects.
        /// </summary>
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs { get
            {
                return new ChildOutput[] {
                    primaryHeaveChildOutput,
                    secondaryHeaveChildOutput,
                    dedicatedHeaveChildOutput,
                    beltChildOutput
                }.ToList();
            }
        }

        /// <summary>
        /// Fresh defaults are marked version 2, so Upgrade does not apply the version 1 migration
        /// to them.
        /// </summary>
        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            Settings.SettingsVersion = 2;
        }

        /// <summary>
        /// Settings older than version 2 get the primary heave output enabled, with MaxOutputRange
        /// copied into its output value; later versions pass through unchanged.
        /// </summary>
        protected override void Upgrade([CanBeNull] AudioEffectSettings settings)
        {
            if (settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;
                primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;

                if (primaryHeaveChildOutput.ChildOuputSettings.IsEnabled)
                {
                    primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
                }
            }
        }

        /// <summary>
        /// This is an iterator, so nothing here runs, capture creation included, until the caller
        /// enumerates the result.
        /// </summary>
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(
            [CanBeNull] IMotionGeometry geometry, 
            [CanBeNull] IMotionInputData data, 
            AudioEffectSettings settings, 
            AxisCapabilities axisCapabilities)
        {
            // Rebuilds the filters if the cutoff changed; while no capture exists its format is
            // unknown, so this call does nothing.
            AllocateFilters(settings);

            // Marks the capture as in use so UpdateUIDataInternal does not close it.
            lastUsage = DateTime.UtcNow;
            // Retries at most once every 3 seconds while no capture exists; lasttry starts at
            // MinValue, so the first call tries immediately.
            if (waveIn == null)
                if ((DateTime.UtcNow - lasttry).TotalSeconds > 3)
                {
                    lasttry = DateTime.UtcNow;
                    try
                    {
                        lock (allocationLock)
                        {
                            // Drops the buffer of any earlier capture so it is not played before
                            // new data arrives.
                            lastSamples = null;
                            waveIn = new WasapiLoopbackCaptureEx(30);
                            waveIn.DataAvailable += OnDataAvailable;
                            waveIn.RecordingStopped += WaveIn_RecordingStopped;
                            // Filters need the capture's sample rate, so they are built again
                            // here, now that WaveFormat exists and before OnDataAvailable can use
                            // them.
                            AllocateFilters(settings);

                            waveIn.StartRecording();
                            // Removing the handler first keeps exactly one subscription on the
                            // shared notifier across repeated creations.
                            MMNotificationClientWrapper.Instance.DefaultDeviceChanged -= MMNotificationClientWrapper_DefaultDeviceChanged;
                            MMNotificationClientWrapper.Instance.DefaultDeviceChanged += MMNotificationClientWrapper_DefaultDeviceChanged;
                            MotionLogging.Current.Info("Audio analyzer created");
                        }
                    }
                    catch (Exception e)
                    {
                        // On failure the partly built capture is disposed and waveIn reset, so a
                        // later call retries after the 3-second gap.
                        MotionLogging.Current.Info("Audio analyzer creation failed " + e.ToString());
                        lock (allocationLock)
                        {
                            try
                            {
                                waveIn?.Dispose();
                            }
                            catch (Exception) { }
                            waveIn = null;
                        }
                    }
                }
            // All four values stay 0 until a buffer has arrived.
            double[] res = new double[4] { 0, 0, 0, 0 };

            // Index into the interleaved buffer for the time since it arrived. Example: 10 ms at
            // 48 samples per ms gives frame 480, so the left sample is at index 960 and the right
            // at 961.
            var pd = Math.Floor((DateTime.UtcNow - lastReceived).TotalMilliseconds * samplesPerMs) * 2;
            if (lastSamples != null)
            {   
                // PreAmp is a percentage: 100 passes the filtered sample unchanged, and 50 halves
                // it.
                res[0] = lastSamples.ItemAtIndexOrDefault((int)pd) * settings.PreAmp / 100;
                res[1] = lastSamples.ItemAtIndexOrDefault((int)(pd + 1)) * settings.PreAmp / 100;
                res[2] = lastSamples.ItemAtIndexOrDefault((int)pd) * settings.PreAmp / 100;
                res[3] = lastSamples.ItemAtIndexOrDefault((int)(pd + 1)) * settings.PreAmp / 100;   
            }

            // Game time in ms drives the downsampling clock, while sample lookup uses the wall
            // clock.
            var time = data.TimeData.TimeMs;

            if (settings.EnableDownSampling)
            {   
                // Holds a result until 1000 / DownSamplingFrequency ms of game time pass, so 20
                // refreshes every 50 ms; between refreshes the held array is returned.
                if (lastRes == null || time - lastUpdate >= 1000 / settings.DownSamplingFrequency)
                {
                    // lastRes is per instance, unlike the shared capture state.
                    lastRes = res;
                    lastUpdate = time;
                }
                res = lastRes;
             }
            // Each platform output gets the left/right pattern, with half of its OutputValue
            // passed as the amplitude argument.
            if (primaryHeaveChildOutput.IsActive)
            {
                // ToList builds every component before the first one is yielded.
                foreach (var he in primaryHeaveChildOutput.AttachedGeometry.GetHapticsFromCorners(Geometry.G2Actuators.HapticPattern.LeftRight, res, 1, primaryHeaveChildOutput.OutputValue / 2, true, null).ToList())
                {
                    yield return he;
                }
            }
            if (secondaryHeaveChildOutput.IsActive)
            {
                foreach (var he in secondaryHeaveChildOutput.AttachedGeometry.GetHapticsFromCorners(Geometry.G2Actuators.HapticPattern.LeftRight, res, 1, secondaryHeaveChildOutput.OutputValue / 2, true, null).ToList())
                {
                    yield return he;
                }
            }

            // Belt and dedicated heave share one value aggregated from the four, scaled by each
            // output's OutputValue.
            var aggregated = res.MaxBy(i => i);
            if (beltChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, aggregated, aggregated * beltChildOutput.OutputValue);
            }
            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, aggregated, aggregated * dedicatedHeaveChildOutput.OutputValue);
            }

        }
        /// <summary>
        /// Stops recording on a worker task under the lock. The resulting RecordingStopped event
        /// runs Close, which clears waveIn, so the next motion update opens a capture on the new
        /// default device.
        /// </summary>
        private static void MMNotificationClientWrapper_DefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            Task.Run(() => {
                lock (allocationLock)
                {
                    try
                    {
                        waveIn?.StopRecording();
                    }
                    catch (Exception) { }
                }
            });
        }

        /// <summary>
        /// Raised whenever capture ends, whether it was requested or not.
        /// </summary>
        private static void WaveIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Detaches waveIn under the lock so motion updates see null at once. The old capture is
        /// then stopped and disposed on a worker task, and errors there are ignored.
        /// </summary>
        private static void Close()
        {
            if (waveIn != null)
            {
                lock (allocationLock)
                {
                    var old = waveIn;
                    waveIn = null;
                    Task.Run(() => {
                        try
                        {
                            old?.StopRecording();
                            old?.Dispose();
                            MotionLogging.Current.Info("Motion Audio analyzer stopped");
                        }
                        catch (Exception) { }
                    });

                }
            }
        }

        /// <summary>
        /// One filter per channel, since a biquad keeps state from sample to sample.
        /// </summary>
        static BiQuadFilter filterLeft;
        static BiQuadFilter filterRight;
        /// <summary>
        /// Rebuilds both filters with a fixed Q of 1 when the cutoff changes or they don't exist
        /// yet, but only once the capture's sample rate is known. Rebuilding discards their
        /// internal state.
        /// </summary>
        private static void AllocateFilters(AudioEffectSettings settings)
        {
            if (lastLowPass != settings.LowPassFrequency || filterLeft == null || filterRight == null)
            {
                if (waveIn?.WaveFormat != null)
                {
                    filterLeft = BiQuadFilter.LowPassFilter(
                         waveIn.WaveFormat.SampleRate,
                         (float)settings.LowPassFrequency,
                         1);
                    filterRight = BiQuadFilter.LowPassFilter(
                         waveIn.WaveFormat.SampleRate,
                         (float)settings.LowPassFrequency,
                         1);
                    // Recorded only after a successful build, so a skipped build is retried on the
                    // next call.
                    lastLowPass = settings.LowPassFrequency;
                }
            }
        }

        /// <summary>
        /// Latest filtered, interleaved buffer; a whole new array replaces it on each callback.
        /// </summary>
        static float[] lastSamples = null;
        static DateTime lastReceived;
        /// <summary>
        /// Samples per ms per channel, set from the capture rate in OnDataAvailable. The default of
        /// 1000 only applies before the first buffer, when lastSamples is null anyway.
        /// </summary>
        static int samplesPerMs = 1000;
        static DateTime lasttry = DateTime.MinValue;
        /// <summary>
        /// Starts at MinValue, so UpdateUIDataInternal closes the capture unless a motion update
        /// has run.
        /// </summary>
        static DateTime lastUsage = DateTime.MinValue;
        static double lastLowPass;

        /// <summary>
        /// Runs on the capture thread. It converts the raw bytes to float samples through an NAudio
        /// sample provider in the capture's own format, low-pass filters them, and publishes the
        /// array with its arrival time for GetMotionComponentsCore to index.
        /// </summary>
        private static void OnDataAvailable(object sender, WaveInEventArgs e)
        {
            // Check if sender is WasapiCapture
            if (!(sender is WasapiCapture capture))
                return;

            byte[] buffer = e.Buffer;
            int bytesRecorded = e.BytesRecorded;

            // Calculate number of samples and channels
            int blockAlign = capture.WaveFormat.BlockAlign;
            int sampleRate = ((WasapiCapture)sender).WaveFormat.SampleRate;

            int channels = ((WasapiCapture)sender).WaveFormat.Channels;
            // Bytes per sample, despite the name: 32-bit float gives 4. A result of 0 falls back
            // to 2.
            int bitsPerSample = ((WasapiCapture)sender).WaveFormat.BitsPerSample / 8;
            if (bitsPerSample == 0) bitsPerSample = 2;
            // Buffers under 8 bytes are dropped and the previous buffer stays in use.
            if (bytesRecorded < 8)
                return;

            // Convert buffer to float samples
            int sampleCount = bytesRecorded / bitsPerSample;
            // Trims to whole frames: 3842 bytes at 4 bytes per sample is 960 samples, which stays
            // 960 in stereo.
            sampleCount = sampleCount / channels * channels;

            // Reading through a sample provider yields floats whatever the capture's encoding.
            var localSampleProvider = new RawSourceWaveStream(buffer, 0, bytesRecorded, ((WasapiCapture)sender).WaveFormat).ToSampleProvider();

            var samples = new float[sampleCount];
            localSampleProvider.Read(samples, 0, sampleCount);
            timeRecording += e.BytesRecorded / (capture.WaveFormat.SampleRate * 2d);

            // Apply low-pass filter
            for (int i = 0; i < sampleCount; i += channels)
            {
                // The first two channels of each frame are treated as left and right.
                samples[i] = filterLeft.Transform(samples[i]);
                samples[i + 1] = filterRight.Transform(samples[i + 1]);
            }
            if (capture != null)
            {
                // Swapping the reference, rather than filling a shared array, means a reader never
                // sees a half-filtered buffer.
                lastSamples = samples;
                // Integer division drops fractions: 48000 Hz gives 48 and 44100 Hz gives 44.
                lastReceived = DateTime.UtcNow; samplesPerMs = sampleRate / 1000;
            }
        }

        /// <summary>
        /// Per-instance downsampling state: game time of the last refresh and the held result.
        /// </summary>
        double lastUpdate;
        double[] lastRes;
        /// <summary>
        /// Closes the shared capture when no motion update has run for over 5 seconds; the next
        /// update opens it again.
        /// </summary>
        public override void UpdateUIDataInternal()
        {
            if ((DateTime.UtcNow - lastUsage).TotalSeconds > 5)
            {
                Close();
            }
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return true;
        }

        /// <summary>
        /// Unavailable only for the null geometry, while every game is accepted.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return !(geometry is Geometry.Composites.GenericGeometryNull);
        }
    }

    /// <summary>
    /// Moves a value toward a target like a body with bounded acceleration, deceleration and speed,
    /// braking so it stops on the target instead of passing it.
    /// </summary>
    public sealed class ScaleFollower
    {
        private double _scale;
        private double _velocity;
        private bool _initialized;
        private const double Epsilon = 1e-6;
        public double Value => _scale;
        public double Velocity => _velocity;
        public double MaxSpeed { get; set; } = 1;
        public double Acceleration { get; set; } = 5;
        public double Deceleration { get; set; } = 5;

        /// <summary>
        /// Called with the elapsed seconds on each step; returns the new value.
        /// </summary>
        public double Update(double targetScale, double dt)
        {
            // A zero or negative time step leaves the state unchanged.
            if (dt <= 0)
                return _scale;

            // First update sets state directly
            if (!_initialized)
            {
                // The first target is taken at once, so the follower starts at rest on it rather
                // than rising from 0.
                _scale = targetScale;
                _velocity = 0;
                _initialized = true;
                return _scale;
            }

            double error = targetScale - _scale;
            double dist = Math.Abs(error);

            // Snap and decel if close enough
            if (dist < Epsilon && Math.Abs(_velocity) < Epsilon)
            {
                // Already at rest within 1e-6 of the target, so the value snaps exactly to it.
                _scale = targetScale;
                _velocity = 0;
                return _scale;
            }

            // Determine direction
            int dir = Math.Sign(error);

            // “Cruise” speed based on distance: v = sqrt(2 * dec * dist)
            double sqrSpeed = dist > 0
                ? Math.Sqrt(2 * Deceleration * dist)
                : 0;
            // Braking speed is the fastest speed from which Deceleration still stops within dist,
            // capped by MaxSpeed. With Deceleration 2 and dist 0.5 it is sqrt(2) ≈ 1.41, under a
            // MaxSpeed of 4.
            double cruise = Math.Min(MaxSpeed, sqrSpeed);
            double desiredVel = dir * cruise;

            // Choose accel vs decel rate each time
            double rate = Math.Abs(desiredVel) > Math.Abs(_velocity)
                          ? Acceleration
                          : Deceleration;

            // Compute delta-v limited by how much we can actually change in dt
            double deltaV = desiredVel - _velocity;
            // With Acceleration 2 and dt 0.02, velocity may change by 0.04 per step, so from rest
            // it becomes 0.04 toward 1.41.
            double maxStep = rate * dt;
            if (Math.Abs(deltaV) > maxStep)
                deltaV = Math.Sign(deltaV) * maxStep;

            // Apply new velocity and integrate position
            _velocity += deltaV;
            // Position uses the updated velocity: 0.04 × 0.02 moves the value by 0.0008.
            _scale += _velocity * dt;

            // Clamp overshoot
            if ((targetScale - _scale) * error < 0)
            {
                // If the step crossed the target, the remaining error changes sign; the value
                // lands on the target and stops.
                _scale = targetScale;
                _velocity = 0;
            }

            return _scale;
        }

        /// <summary>Reset state to a given scale (e.g. between samples or restarts).</summary>
        public void Reset(double scale)
        {
            // Marks the follower as initialized, so the next Update moves from this scale instead
            // of jumping to the target.
            _scale = scale;
            _velocity = 0;
            _initialized = true;
        }
    }

    /// <summary>
    /// Widens input ranges toward a moving average of the signal and exposes its state to the UI
    /// through property change notifications.
    /// </summary>
    public class DynamicRangeCompressionHelper : INotifyPropertyChanged
    {
        ScaleFollower factorFollower = new ScaleFollower();
        /// <summary>
        /// Averages the input over the last 250 ms of game time.
        /// </summary>
        TaltaZa.Extensions.TimeMovingAverageMotion timeMovingAverage = new TaltaZa.Extensions.TimeMovingAverageMotion() { MaxTimeMs = 250 };

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public double CurrentAverage()
        {
            return timeMovingAverage.CurrentAverage;
       }

        double _currentAverageUI;

        public double CurrentAverageUI
        {
            get { return _currentAverageUI; }
            // PropertyChanged is raised only when the value actually changes.
            set { if (_currentAverageUI == value) return; _currentAverageUI = value; OnPropertyChanged(); }
        }

        double _lastMaxInputRangeUI;
        public double LastMaxInputRangeUI {
            get { return _lastMaxInputRangeUI; }
            private set { if (_lastMaxInputRangeUI == value) return; _lastMaxInputRangeUI = value; OnPropertyChanged();}
        }

        /// <summary>
        /// Last positive range from the double overload, shown by UpdateUIDataInternal; the
        /// EffectBounds overload leaves it as it was.
        /// </summary>
        double lastMaxInputRange = 0;
        /// <summary>
        /// With compression off, the bounds come back as a clone, so the caller never gets the
        /// instance it passed in.
        /// </summary>
        public EffectBounds Compute(IDynamicRangeCompressionSettings settings,  double currentValue, ITimeData time, EffectBounds bounds)
        {
            if (!settings.EnableDynamicRangeCompression)
                return bounds.Clone();

            return Compute(currentValue, time, bounds);
        }

        /// <summary>
        /// Single-range form: both sides start from maxInputRange and only the positive result is
        /// kept.
        /// </summary>
        public double Compute(IDynamicRangeCompressionSettings settings, double currentValue, ITimeData time, double maxInputRange)
        {
            if (!settings.EnableDynamicRangeCompression)
                return maxInputRange;

            double maxInputRangePositive = maxInputRange, maxInputRangeNegative = maxInputRange;
            Compute(currentValue, time, ref maxInputRangePositive, ref maxInputRangeNegative);
            lastMaxInputRange = maxInputRangePositive;
            return maxInputRangePositive;
        }

        private EffectBounds Compute(double currentValue, ITimeData time, EffectBounds bounds)
        {
            var result = bounds.Clone();
            var maxInputRangePositive = result.MaxInputRangePositive;
            var maxInputRangeNegative = result.MaxInputRangeNegative;
            Compute(currentValue, time, ref maxInputRangePositive, ref maxInputRangeNegative);
            result.MaxInputRangePositive = maxInputRangePositive;
            result.MaxInputRangeNegative = maxInputRangeNegative;
            return result;
        }

        /// <summary>
        /// Growth is relative to the ranges passed in, so callers must pass the previous frame's
        /// ranges for widening to build up over time.
        /// </summary>
        private void Compute(double currentValue, ITimeData time, ref double maxInputRangePositive, ref double maxInputRangeNegative)
        {
            var previousMaxInputRangePositive = maxInputRangePositive;
            var previousMaxInputRangeNegative = maxInputRangeNegative;

            // Time goes to the average in seconds.
            timeMovingAverage.Enqueue(currentValue, time.TimeMs / 1000.0);

            // The 10% margin keeps the range above the average: an average of 2 gives a target of
            // 2.2.
            var targetSize = timeMovingAverage.CurrentAverage * 1.1;

            // A positive target can only widen the positive side and a negative target only the
            // negative side: a target of -3 gives 0 and 3.
            var successivePositiveRange = Math.Abs(Math.Max(0, targetSize));
            var successiveNegativeRange = Math.Abs(Math.Min(0, targetSize));

            maxInputRangePositive = Math.Max(previousMaxInputRangePositive, successivePositiveRange);
            maxInputRangeNegative = Math.Max(previousMaxInputRangeNegative, successiveNegativeRange);

            // The widening factor is the larger of the two growth ratios. For example, a range of
            // 2 with a target of 3 gives 1.5. A previous range of 0 makes the ratio infinite, and
            // a side whose range stays 0 counts as 1.
            var rangeFactor = Math.Max(maxInputRangePositive == 0 ? 1 : maxInputRangePositive / previousMaxInputRangePositive, maxInputRangeNegative == 0 ? 1 : maxInputRangeNegative / previousMaxInputRangeNegative);
            // Follower limits are set again on every call. The follower smooths the factor, so a
            // jump from 1 to 1.5 ramps in over several frames.
            factorFollower.Acceleration = 2;
            factorFollower.Deceleration = 2;
            factorFollower.MaxSpeed = 4;
            // Game time gives the step length.
            double dt = time.ClampedDtSeconds;
            double factor2 = factorFollower.Update(rangeFactor, dt);

            // The smoothed factor scales the previous ranges, not the targets: a previous range of
            // 2 with factor 1.2 gives 2.4, even when the target is 3.
            var maxInputRangePositiveOut = previousMaxInputRangePositive * factor2;
            var maxInputRangeNegativeOut = previousMaxInputRangeNegative * factor2;

            // Ranges never shrink here; a factor under 1 leaves them at their previous values.
            maxInputRangePositive = Math.Max(previousMaxInputRangePositive, maxInputRangePositiveOut);
            maxInputRangeNegative = Math.Max(previousMaxInputRangeNegative, maxInputRangeNegativeOut);

        }

        internal void ResetStatesCore()
        {
            // Restarts at factor 1, meaning no widening, and empties the average.
            factorFollower.Reset(1);
            timeMovingAverage.Clear();
        }



        internal void UpdateUIDataInternal()
        {
            // Copies the current average and last range into the properties that notify the UI.
            CurrentAverageUI = CurrentAverage();
            LastMaxInputRangeUI = lastMaxInputRange;
        }
    }
}
