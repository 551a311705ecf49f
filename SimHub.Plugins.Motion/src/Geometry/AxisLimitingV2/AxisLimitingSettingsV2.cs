/*
 * Manages a fixed set of axis and direction limit slots given at construction, saves their entries
 * to JSON under "Limits", and limits motion output frame by frame. The Limits getter creates an
 * entry for any missing slot and links it back to this object. The constructor and deserialization
 * both run it so every slot has an entry. Deserialization clears the defaults, reads the saved
 * entries, drops unknown and duplicate ones, refills the slots and raises a change. Limit() works
 * in two passes. First it eases each entry's effective values toward its settings, then it scales
 * the axis values through one downscaler per axis.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Contracts;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.AxisLimitingV2
{
    public class AxisLimitingSettingsV2 : INotifyPropertyChanged
    {
        [JsonIgnore]
        public GeometrySettingsBase GeometrySettings { get; }

        /// <summary>
        /// Private backing store that Json.NET reads and writes through the JsonProperty name
        /// "Limits".
        /// </summary>
        [JsonProperty("Limits")]
        private ObservableCollection<AxisLimitEntry> _limits { get; } = new ObservableCollection<AxisLimitEntry>();
        /// <summary>
        /// One scaler per axis, created on first use. The Positive and Negative entries of an axis
        /// share it.
        /// </summary>
        private Dictionary<MotionAxis, ActiveDownScaler> Downscalers { get; } = new Dictionary<MotionAxis, ActiveDownScaler>();

        /// <summary>
        /// The allowed slots. Their order sets the order of Limits and of both passes in Limit().
        /// </summary>
        private readonly (MotionAxis Axis, LimitDirection Direction)[] axisLimitEntries;

        public AxisLimitingSettingsV2(
            GeometrySettingsBase geometrySettingsBase,
            params (MotionAxis Axis, LimitDirection Direction)[] axisLimitEntries)
        {
            this.GeometrySettings = geometrySettingsBase;
            this.axisLimitEntries = axisLimitEntries;

            // ToList forces the lazy Limits iterator to run, so an entry exists for every slot.
            // Without it, no entries would be created.
            this.Limits.ToList();
        }

        public event EventHandler AxisLimitingChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies subscribers, then reapplies the geometry settings. It runs after edits to Limit
        /// or Enabled and after deserialization.
        /// </summary>
        internal void InvokeAxisLimitingChanged()
        {
            this.AxisLimitingChanged?.Invoke(this, new EventArgs());
            this.GeometrySettings?.Geometry?.ApplySettings();
        }

        private bool deserializing;

        [OnSerializing()]
        internal void OnSerializingMethod(StreamingContext context)
        {
        }

        [OnDeserializing()]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            // Clearing makes the saved entries replace the constructor's defaults instead of being
            // added after them.
            lock (this._limits)
            {
                this.deserializing = true;
                this._limits.Clear();
            }
        }

        /// <summary>
        /// Groups entries by axis and direction. A group whose key is not an allowed slot is
        /// removed entirely. Otherwise the first entry in file order is kept and the rest are
        /// removed.
        /// </summary>
        [OnDeserialized()]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Deduplicate

            foreach (var duplicatedEntries in _limits
                .GroupBy(i => (i.MotionAxis, i.LimitDirection))
                .ToList())
            {
                if (!axisLimitEntries.Contains(duplicatedEntries.Key))
                {
                    foreach (var entry in duplicatedEntries)
                    {
                        _limits.Remove(entry);
                    }

                    continue;
                }

                if (duplicatedEntries.Count() > 1)
                {
                    foreach (var entry in duplicatedEntries.Skip(1).ToList())
                    {
                        _limits.Remove(entry);
                    }
                }
            }

            // Populate collection
            var list = this.Limits.ToList();

            this.deserializing = false;
            // Raised only after every entry has its owner, so the geometry sees the full set.
            this.InvokeAxisLimitingChanged();

            // Bound views re-read Limits after loading.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Limits)));
        }

        /// <summary>
        /// Works on a copy of the state and returns it. Every rate below is in limit units per
        /// second.
        /// </summary>
        public IMotionState Limit(IMotionState state, ITimeData timeData)
        {
            var resultantState = new MotionState(state);
            const double downScaleTimeSeconds = 0.25d;

            foreach (var limit in axisLimitEntries)
            {
                var scaler = Downscalers.GetOrAdd(limit.Axis, () => new ActiveDownScaler());

                var item = _limits.FirstOrDefault(i => i.MotionAxis == limit.Axis && i.LimitDirection == limit.Direction);
                var axisValue = resultantState.GetAxis(item.MotionAxis);
                // The effective limit changes by at most dt × 5 per frame. For example, a 0.02 s
                // frame allows a change of 0.1.
                var step = 5d;

                if (item.EffectiveLimit != item.Limit || item.EffectiveEnabled != item.Enabled)
                {
                    // True when the current axis value is on the side this entry limits. Both
                    // counts as always true.
                    var directionShowsBefore =
                        (item.LimitDirection == LimitDirection.Positive && axisValue >= 0d) ||
                        (item.LimitDirection == LimitDirection.Negative && axisValue < 0d) ||
                        (item.LimitDirection == LimitDirection.Both);

                    item.PendingChanges = true;

                    // When a limit is switched on while the value is on the limited side, the
                    // limit starts at the larger of 1.5 × |value| and the limit. For value 40 and
                    // limit 20 it starts at 60. Later frames then step it down toward 20 through
                    // the last branch.
                    if (item.Enabled != item.EffectiveEnabled && item.Enabled)
                    {
                        item.EffectiveEnabled = true;

                        if (!directionShowsBefore)
                        {
                            item.EffectiveLimit = item.Limit;
                        }
                        else
                        {
                            item.EffectiveLimit = Math.Max(Math.Abs(axisValue) * 1.5d, item.Limit);
                        }
                    }
                    else if (item.Enabled != item.EffectiveEnabled)
                    {
                        // When a limit is switched off and the value is on the other side, it
                        // turns off at once. Otherwise the effective limit rises toward 1.5 ×
                        // |value|, and it turns off only once the scaler reports a scale of 1 or
                        // more.
                        if (!directionShowsBefore)
                        {
                            item.EffectiveEnabled = false;
                        }
                        else
                        {
                            var target = Math.Max(Math.Abs(axisValue) * 1.5d, item.EffectiveLimit);
                            var delta = (target - item.EffectiveLimit).Clamp(0, timeData.ClampedDtSeconds * step);
                            item.EffectiveLimit += delta;

                            if (scaler.LastScaleUsed >= 1.0d)
                            {
                                item.EffectiveEnabled = false;
                            }
                        }
                    }
                    else
                    {
                        // Steps toward the configured limit in both directions. The step down is
                        // bounded by DtSeconds and the step up by ClampedDtSeconds.
                        var delta = (item.Limit - item.EffectiveLimit).Clamp(-timeData.DtSeconds * step, timeData.ClampedDtSeconds * step);
                        item.EffectiveLimit += delta;
                    }
                }
                else
                {
                    // Cleared once the effective values match the settings.
                    item.PendingChanges = false;
                }
            }

            // The second pass applies the effective limits through the scalers.
            foreach (var limit in axisLimitEntries)
            {
                var scaler = Downscalers.GetOrAdd(limit.Axis, () => new ActiveDownScaler());

                var item = _limits.FirstOrDefault(i => i.MotionAxis == limit.Axis && i.LimitDirection == limit.Direction);
                var axisValue = resultantState.GetAxis(item.MotionAxis);

                if (item is { } axisLimitValue)
                {
                    // Both applies one limit to both signs.
                    if (axisLimitValue.LimitDirection == LimitDirection.Both)
                    {
                        if (axisLimitValue.EffectiveEnabled)
                        {
                            var result = (double)scaler.ScaleMe(
                                resultantState.GetAxis(axisLimitValue.MotionAxis),
                                axisLimitValue.EffectiveLimit, timeData, downScaleTimeSeconds);

                            resultantState.SetAxis(axisLimitValue.MotionAxis, result);
                        }
                        else
                        {
                            // Resetting the scaler drops its state while the limit is off.
                            scaler.Reset();
                        }
                    }
                    else if (axisLimitValue.LimitDirection == LimitDirection.Positive)
                    {
                        // Negative entries are handled here through their Positive counterpart, so
                        // a Positive slot needs a Negative entry for the same axis or this throws.
                        var negativeCounterpart = limit.Direction == LimitDirection.Positive
                            ? _limits.FirstOrDefault(i => i.MotionAxis == limit.Axis && i.LimitDirection == LimitDirection.Negative) ?? throw new Exception()
                            : null;

                        // Scaling goes on while either side is on, or while the scaler's last
                        // scale is still below 1, so the output can return to full scale. A side
                        // that is off gets 9999 in place of a limit.
                        if (axisLimitValue.EffectiveEnabled || negativeCounterpart.EffectiveEnabled || scaler.LastScaleUsed < 1d)
                        {
                            var hypotheticalPositiveLimit = axisLimitValue.EffectiveEnabled ? axisLimitValue.EffectiveLimit : 9999d;
                            var hypotheticalNegativeLimit = negativeCounterpart.EffectiveEnabled ? negativeCounterpart.EffectiveLimit : 9999d;
                            // The sign of the current axis value decides which side's limit
                            // applies.
                            var limitToUse = (axisValue >= 0) ? hypotheticalPositiveLimit : hypotheticalNegativeLimit;

                            var result = (double)scaler.ScaleMe(resultantState.GetAxis(axisLimitValue.MotionAxis),
                                limitToUse, timeData, downScaleTimeSeconds);

                            resultantState.SetAxis(axisLimitValue.MotionAxis, result);
                        }
                        else
                        {
                            scaler.Reset();
                        }
                    }
                }
            }

            return resultantState;
        }


        [JsonIgnore]
        public IEnumerable<AxisLimitEntry> Limits
        {
            get
            {
                // Each time it is enumerated, this yields one entry per slot in slot order and
                // adds any that are missing. Setting the owner each time raises no event once it
                // is already assigned.
                foreach (var limit in axisLimitEntries)
                {
                    var item = _limits.FirstOrDefault(i => i.MotionAxis == limit.Axis && i.LimitDirection == limit.Direction);

                    if (item == null)
                    {
                        item = new AxisLimitEntry
                        {
                            MotionAxis = limit.Axis,
                            LimitDirection = limit.Direction
                        };

                        _limits.Add(item);
                    }

                    item.AxisLimitingSettingsV2 = this;
                    yield return item;
                }
            }
        }
    }
}
