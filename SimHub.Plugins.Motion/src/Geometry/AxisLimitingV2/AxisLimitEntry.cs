/*
 * Holds the settings for one axis and direction limit: on/off, the limit value and a
 * dynamic-scaler flag, plus runtime state the owning settings object drives. Setters raise
 * PropertyChanged only when the value really changes. The entry listens to its own event, so edits
 * to Limit or Enabled are passed to the owner's InvokeAxisLimitingChanged. EffectiveLimit,
 * EffectiveEnabled and PendingChanges are written by AxisLimitingSettingsV2.Limit as it eases
 * toward the configured values. Label and UnitFormat are display strings built from the axis and
 * are left out of JSON.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SimHub.Plugins.Motion.Models;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Geometry.AxisLimitingV2
{
    public class AxisLimitEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Any change to Limit or Enabled, including one made by a JSON setter, reaches
        /// RaiseValueChanged through this handler. Until an owner is assigned, that call does
        /// nothing because the owner reference is null.
        /// </summary>
        public AxisLimitEntry()
        {
            this.PropertyChanged += AxisLimitValue_PropertyChanged;
        }

        /// <summary>
        /// Only Limit and Enabled notify the owner; the other properties just raise
        /// PropertyChanged.
        /// </summary>
        private void AxisLimitValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.Limit))
            {
                this.RaiseValueChanged();
            }

            if (e.PropertyName == nameof(this.Enabled))
            {
                this.RaiseValueChanged();
            }
        }

        bool _Enabled;
        public bool Enabled
        {
            get => _Enabled;
            set
            {
                // The equality guard stops repeat notifications, so geometry is not reapplied when
                // the value is unchanged.
                if (_Enabled == value)
                    return;
                _Enabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default limit for a new entry, in the units shown by UnitFormat.
        /// </summary>
        double _Limit = 50.0d;
        public double Limit
        {
            get => _Limit;
            set
            {
                // Exact double comparison, so any nonzero difference counts as a change.
                if (_Limit == value)
                    return;
                _Limit = value;
                OnPropertyChanged();
            }
        }

        MotionAxis _MotionAxis;
        public MotionAxis MotionAxis
        {
            get => _MotionAxis;
            set
            {
                if (_MotionAxis == value)
                    return;
                _MotionAxis = value;
                // Label and UnitFormat are both derived from the axis, so bindings to them must
                // refresh too.
                OnPropertyChanged(nameof(Label));
                OnPropertyChanged(nameof(UnitFormat));
                OnPropertyChanged();
            }
        }

        LimitDirection _LimitDirection;
        public LimitDirection LimitDirection
        {
            get => _LimitDirection;
            set
            {
                if (_LimitDirection == value)
                    return;
                _LimitDirection = value;
                // Label includes the direction text, so it must refresh when the direction
                // changes.
                OnPropertyChanged(nameof(Label));
                OnPropertyChanged();
            }
        }

        bool _UseDynamicScaler;
        public bool UseDynamicScaler
        {
            get => _UseDynamicScaler;
            set
            {
                if (_UseDynamicScaler == value)
                    return;
                _UseDynamicScaler = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public string Label
        {
            get
            {
                // Both yields an empty label, which names both directions below. Every
                // direction other than Both and Positive uses the first direction label.
                var directionLabel = LimitDirection switch
                {
                    LimitDirection.Both => "",
                    LimitDirection.Positive => MotionAxis.GetDirectionLabel2(),
                    _ => MotionAxis.GetDirectionLabel1()
                };

                if (directionLabel == "")
                {
                    // TrimEnd drops trailing spaces from the label text.
                    return $"{MotionAxis.GetLabel()} ({MotionAxis.GetDirectionLabel1()} or {MotionAxis.GetDirectionLabel2()} limit)".TrimEnd();
                }

                return $"{MotionAxis.GetLabel()} ({directionLabel} limit)".TrimEnd();
            }
        }

        /// <summary>
        /// A composite format string for string.Format: a {0} placeholder formatted for the axis
        /// unit kind, then the short unit label.
        /// </summary>
        [JsonIgnore]
        public string UnitFormat => "{0:" + MotionAxis.GetUnitKind().GetIdealFormat() + "} " + MotionAxis.GetShortUnitLabel();

        /// <summary>
        /// Back-reference that the owner's Limits getter sets. It is kept out of JSON.
        /// </summary>
        AxisLimitingSettingsV2 _AxisLimitingSettingsV2;
        [JsonIgnore]
        public AxisLimitingSettingsV2 AxisLimitingSettingsV2
        {
            get => _AxisLimitingSettingsV2;
            set
            {
                if (Equals(_AxisLimitingSettingsV2, value))
                    return;
                _AxisLimitingSettingsV2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The limit actually applied. Limit() moves it toward Limit at a bounded rate instead of
        /// jumping.
        /// </summary>
        [JsonIgnore]
        public double EffectiveLimit;

        /// <summary>
        /// The on/off state actually applied. It can lag Enabled while a limit fades out.
        /// </summary>
        [JsonIgnore]
        public bool EffectiveEnabled;

        bool _PendingChanges;
        [JsonIgnore]
        public bool PendingChanges
        {
            get => _PendingChanges;
            // The setter is internal, so only this assembly updates the flag. It is true while the
            // effective values differ from the configured ones.
            internal set
            {
                if (_PendingChanges == value)
                    return;
                _PendingChanges = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        internal void RaiseValueChanged() => this.AxisLimitingSettingsV2?.InvokeAxisLimitingChanged();

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
