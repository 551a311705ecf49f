/*
 * Replays a recorded session through a copy of a motion effect and summarizes what the effect
 * received and produced. Analyze opens the record file with the binary deserializer, registers
 * fields on it, and passes it to RunSimulation. RunSimulation steps simulated time in fixed 2.7 ms
 * increments, feeds the matching recorded sample to the cloned effect at each step and collects
 * one AnalizerPoint per step. Analyze then computes the min, max and 0.999 quantiles of the source
 * values and of the unscaled output, or flags insufficient data when no steps ran. Dump turns a
 * list of samples into a tab-separated table of values and frame-to-frame differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using SimHub.Plugins.Motion.Binary;
using SimHub.Plugins.Motion.Binary.Serializer;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Models;
using TaltaZa;

namespace SimHub.Plugins.Motion.UI;

public class EffectAnalyzerCore
{
    /// <summary>
    /// The points list is fully built before the deserializer is disposed, so the lazy LINQ queries
    /// below read only the in-memory list, and each metric enumerates it again.
    /// </summary>
    public EffectAnalyzerModel Analyze(IMotionEffect effect, Record record)
    {
        string gameName = PluginManager.Instance.GameName;

        var points = new List<AnalizerPoint>();
        // read data
        using (var sessionData = new CompactBinaryDeserializer<MotionInputData, SessionRecord>(record.FileName))
        {
            // Field registration runs before RunSimulation reads any record from the deserializer.
            Factory.AddFields(sessionData, false);
            points = RunSimulation(effect, sessionData);
        }

        var inputFull = points.Select(i => i.Input);
        var outputReal = points.Select(i => i.Unscaled);
        var inputFullABS = points.Select(i => Math.Abs(i.Input));
        var outputABS = points.Select(i => Math.Abs(i.Unscaled));

        // Enumerable.Max and Min throw on an empty sequence, so this guard keeps a record that
        // produced no steps from throwing.
        if (inputFull.Any())
        {
            return new EffectAnalyzerModel
            {
                RecordCount = points.Count(),
                InputEffectAnalyzerMetric = new EffectAnalyzerMetric
                {
                    Max = inputFull.Max(),
                    Min = inputFull.Min(),
                    SelectedPercentile = MathNet.Numerics.Statistics.Statistics.Quantile(inputFullABS, 0.999),
                    SelectedPercentilePositive = MathNet.Numerics.Statistics.Statistics.Quantile(inputFull.Where(i => i >= 0), 0.999),
                    SelectedPercentileNegative = -MathNet.Numerics.Statistics.Statistics.Quantile(inputFull.Where(i => i <= 0).Select(i => Math.Abs(i)), 0.999),
                },
                OutputEffectAnalyzerMetric = new EffectAnalyzerMetric
                {
                    Max = outputReal.Max(),
                    Min = outputReal.Min(),
                    SelectedPercentile = MathNet.Numerics.Statistics.Statistics.Quantile(outputABS, 0.999),
                    SelectedPercentilePositive = MathNet.Numerics.Statistics.Statistics.Quantile(outputReal.Where(i => i >= 0), 0.999),
                    SelectedPercentileNegative = -MathNet.Numerics.Statistics.Statistics.Quantile(outputReal.Where(i => i <= 0).Select(i => Math.Abs(i)), 0.999),
                },
                Data = points,
            };
        }

        // Metrics and Data are left null here, so readers check InsufficientData first.
        return new EffectAnalyzerModel
                   { InsufficientData = true };
    }

    private static List<AnalizerPoint> RunSimulation(IMotionEffect effect, CompactBinaryDeserializer<MotionInputData, SessionRecord> data)
    {
        var points = new List<AnalizerPoint>();
        // The clone gets its own flags so the live effect is untouched, while ParentProfile and
        // ActivePreset are then pointed at the original's objects.
        var simEffect = effect.JsonClone();
        // Isolation and mute flags are cleared and the effect is enabled so solo or disabled state
        // in the profile does not silence the simulated output.
        simEffect.SettingsBase.IsIsolated = false;
        simEffect.SettingsBase.IsMutedByIsolatedEffect = false;
        simEffect.SettingsBase.IsEnabled = true; // even disabled effects can run
        simEffect.IsSimulation = true;
        simEffect.ParentProfile = effect.ParentProfile;
        simEffect.ActivePreset = effect.ActivePreset;

        // Platform and availability are set once, before the first GetComponents call in the loop.
        simEffect.UpdateCurrentPlatform(effect.ParentProfile.Settings);
        simEffect.UpdateAvailability(PluginManager.Instance.GameManager.GetFeedbackCapabilities(false));

        var startTimeMs = data.MetaData.StartTimeMs;
        var endTimeMs = data.MetaData.LastTimeMs;
        var currentTimeMs = startTimeMs;

        // The first MoveNext primes the enumerator so recordSettings holds the first recorded
        // sample before the loop starts comparing times.
        var enumerator = data.ReadRecords().GetEnumerator();
        enumerator.MoveNext();
        var recordSettings = enumerator.Current;
        var axisCapabilities = effect.ParentProfile.Settings.GeometryAggregator.GetAllAxisCapabilities();
        // Example: start 1000 and end 1010 give steps at 1000, 1002.7, 1005.4 and 1008.1, so four
        // points; end itself is never reached.
        const float _targetDt = 2.7f;
        for (; currentTimeMs < endTimeMs; currentTimeMs += _targetDt) // process frames
        {
            // The loop advances to the first record whose time is at or after the step time. With
            // records at 0, 5 and 10 ms, the steps at 0, 2.7 and 5.4 use records 0, 5 and 10, and
            // a record is reused when steps are denser than records.
            while (recordSettings.TimeData.TimeMs < currentTimeMs) // costil to repeat records if needed, this shavs away some precision but for ~1ms increments it does not matter, bonus is that it even lag compensates with the skipped frames if they exist
            {
                enumerator.MoveNext();
                recordSettings = enumerator.Current;
            }

            // get motoin input
            var motionInput = recordSettings.ShallowCopy();

            // The unfiltered and belt channels are filled from the recorded main channels on the
            // copy, so effects reading those channels see the same values.
            motionInput.UnfilteredAccelerationSurge = motionInput.AccelerationSurge;
            motionInput.UnfilteredAccelerationHeave = motionInput.AccelerationHeave;
            motionInput.UnfilteredAccelerationSway = motionInput.AccelerationSway;
            motionInput.UnfilteredOrientationPitchDegrees = motionInput.OrientationPitchDegrees;

            motionInput.BeltAccelerationSurge = motionInput.AccelerationSurge;
            motionInput.BeltAccelerationHeave = motionInput.AccelerationHeave;
            motionInput.BeltAccelerationSway = motionInput.AccelerationSway;

            // Replacing TimeData gives the effect a constant dt and the simulated time, whatever
            // the spacing of the recorded samples.
            motionInput.TimeData = new TimeData(_targetDt, currentTimeMs);

            MotionEffectComponent unscaledRes = null;
            var geometry = effect.ParentProfile.Settings.GetGeometry(effect.MotionTarget);

            // targetRes is the first returned component, and the callback captures the first
            // unscaled component into unscaledRes during the same call.
            MotionEffectComponent targetRes = simEffect.GetComponents(geometry, motionInput, axisCapabilities[effect.MotionTarget],
                                                                      r => unscaledRes = r.First()).First();

            // For the yaw axis only, the scaled output, the source and the unscaled output all
            // pass through NormalizeAngleTo180 before being stored.
            if (targetRes.MotionAxis == MotionAxis.YawDegrees)
            {
                targetRes.OutputValue = GeometryHelpers.NormalizeAngleTo180(targetRes.OutputValue);
                targetRes.SourceValue = GeometryHelpers.NormalizeAngleTo180(targetRes.SourceValue);
                unscaledRes.OutputValue = GeometryHelpers.NormalizeAngleTo180(unscaledRes.OutputValue);
            }

            // The negative scale limits are stored negated so they plot below zero. Time is
            // relative to the session start, and SourceData keeps the recorded sample that was
            // used, not the modified copy.
            points.Add(new AnalizerPoint()
                       {
                           Input = targetRes.SourceValue,
                           Scaled = targetRes.OutputValue,
                           Unscaled = unscaledRes.OutputValue,
                           BottomInputBoundLine = -targetRes.ScaleFromNegative,
                           BottomOutputBoundLine = -targetRes.ScaleToNegative,
                           TopInputBoundLine = targetRes.ScaleFromPositive,
                           TopOutputBoundLine = targetRes.ScaleToPositive,
                           Time = currentTimeMs - startTimeMs,
                           SourceData = recordSettings,

                       });
        }

        return points;
    }

    /// <summary>
    /// The header has 16 tab-separated columns. Rows start at index 1 because each row needs the
    /// previous sample for its differences, so fewer than two samples give only the header. Time
    /// and Dt use two decimals, every value has its decimal point replaced by a comma, and DAngles
    /// sums the pitch and roll changes but not yaw.
    /// </summary>
    private static StringBuilder Dump(List<MotionInputData> samples)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("Index");
        sb.Append("\t");
        sb.Append("Time");
        sb.Append("\t");
        sb.Append("Dt");
        sb.Append("\t");
        sb.Append("Pitch");
        sb.Append("\t");
        sb.Append("Dpitch");
        sb.Append("\t");
        sb.Append("Roll");
        sb.Append("\t");
        sb.Append("DRoll");
        sb.Append("\t");
        sb.Append("Yaw");
        sb.Append("\t");
        sb.Append("DYaw");
        sb.Append("\t");
        sb.Append("DAngles");
        sb.Append("\t");
        sb.Append("Heave");
        sb.Append("\t");
        sb.Append("DHeave");
        sb.Append("\t");
        sb.Append("Sway");
        sb.Append("\t");
        sb.Append("DSway");
        sb.Append("\t");
        sb.Append("Brake");
        sb.Append("\t");
        sb.Append("Throttle");
        sb.AppendLine();

        for (int i = 1; i < samples.Count; i++)
        {
            sb.Append(i);
            sb.Append("\t");
            sb.Append(samples[i].TimeData.TimeMs.ToString("0.00").Replace(".", ","));
            sb.Append("\t");
            sb.Append((samples[i].TimeData.TimeMs - samples[i - 1].TimeData.TimeMs).ToString("0.00").Replace(".", ","));
            sb.Append("\t");
            sb.Append(samples[i].OrientationPitchDegrees.ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(Math.Abs(samples[i].OrientationPitchDegrees - samples[i - 1].OrientationPitchDegrees).ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(samples[i].OrientationRollDegrees.ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(Math.Abs(samples[i].OrientationRollDegrees - samples[i - 1].OrientationRollDegrees).ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(samples[i].OrientationYawDegrees.ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(Math.Abs(samples[i].OrientationYawDegrees - samples[i - 1].OrientationYawDegrees).ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append((Math.Abs(samples[i].OrientationPitchDegrees - samples[i - 1].OrientationPitchDegrees) + Math.Abs(samples[i].OrientationRollDegrees - samples[i - 1].OrientationRollDegrees)).ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(samples[i].AccelerationHeave.ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(Math.Abs(samples[i].AccelerationHeave - samples[i - 1].AccelerationHeave).ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(samples[i].AccelerationSway.ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(Math.Abs(samples[i].AccelerationSway - samples[i - 1].AccelerationSway).ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(samples[i].Brake.ToString().Replace(".", ","));
            sb.Append("\t");
            sb.Append(samples[i].Throttle.ToString().Replace(".", ","));
            sb.AppendLine();
        }

        return sb;
    }

    /// <summary>
    /// One point per simulated step. Input is the effect's source value, Scaled its final output
    /// and Unscaled the component captured through the GetComponents callback.
    /// </summary>
    public class AnalizerPoint
    {
        public double Input { get; set; }
        public double Unscaled { get; set; }
        public double Scaled { get; set; }
        public double Time { get; set; }

        /// <summary>
        /// The bound lines are nullable and take their values from the scale limits of the first
        /// scaled component.
        /// </summary>
        public double? BottomInputBoundLine { get; set; }

        public double? TopInputBoundLine { get; set; }
        public double? BottomOutputBoundLine { get; set; }
        public double? TopOutputBoundLine { get; set; }
        internal MotionInputData SourceData { get; set; }
    }
}
