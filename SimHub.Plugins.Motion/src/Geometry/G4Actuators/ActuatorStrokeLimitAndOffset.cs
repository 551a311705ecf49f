/*
 * Holds an actuator stroke limit and a heave offset, and works out the usable limit and the
 * allowed offset range from the stroke of an attached geometry. The derived values are computed on
 * each read rather than stored. The setters and the stroke-change handler raise notifications for
 * every value that depends on what changed. Assigning Geometry moves the subscription to the
 * stroke-changed event from the old geometry to the new one, so a later stroke change re-notifies
 * the derived values.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.Common;
using System;
using System.ComponentModel;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators
{
    public class ActuatorStrokeLimitAndOffset : IActuatorStrokeLimit, INotifyPropertyChanged
    {
        private double _HeaveOffset;
        private bool _EnableHeaveOffset;
        private bool _EnableActuatorStrokeLimit;
        private IActuatorStroke _Geometry;

        [IgnoreSettingsAutoApply]
        public double HeaveOffset
        {
            get { return _HeaveOffset; }
            set
            {
                if (_HeaveOffset == value) return;
                _HeaveOffset = value;
                OnPropertyChanged(nameof(HeaveOffset));
            }
        }

        [IgnoreSettingsAutoApply]
        [JsonIgnore]
        public double HeaveOffsetLimit
        {
            // Half of the stroke left unused by the effective limit, for example (100 - 80) / 2 =
            // 10 for a 100 mm stroke limited to 80.
            get { return (ActuatorsStroke - ActuatorsStrokeLimitEffective) / 2; }
        }

        [IgnoreSettingsAutoApply]
        public bool EnableHeaveOffset
        {
            get { return _EnableHeaveOffset; }
            set
            {
                if (_EnableHeaveOffset == value) return;
                _EnableHeaveOffset = value;
                OnPropertyChanged(nameof(EnableHeaveOffset));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        [IgnoreSettingsAutoApply]
        public double EffectiveHeaveOffset()
        {
            // The stored offset is clamped only here, so it can sit outside ±HeaveOffsetLimit.
            // With an offset of 15 and a limit of 10 this returns 10. When EnableHeaveOffset is
            // off it returns 0.
            return EnableHeaveOffset ? _HeaveOffset.Clamp(-HeaveOffsetLimit, HeaveOffsetLimit) : 0;
        }

        public bool EnableActuatorStrokeLimit
        {
            get { return _EnableActuatorStrokeLimit; }
            set
            {
                if (_EnableActuatorStrokeLimit == value) return;
                _EnableActuatorStrokeLimit = value;
                // HeaveOffset is re-notified even though its stored value is unchanged, because
                // the clamped effective offset depends on the limit.
                OnPropertyChanged(nameof(HeaveOffsetLimit));
                OnPropertyChanged(nameof(HeaveOffset));
                OnPropertyChanged(nameof(ActuatorsStrokeLimitEffective));
                OnPropertyChanged(nameof(EnableActuatorStrokeLimit));
            }
        }

        /// <summary>
        /// Until this is set, Math.Min keeps the geometry stroke whenever the stroke is below
        /// 99999.
        /// </summary>
        private double _ActuatorsStrokeLimit = 99999;
        [JsonIgnore]
        public double ActuatorsStrokeLimitEffective
        {
            // With a stroke of 150 and a limit of 120, this gives 120 when enabled and 150 when
            // disabled.
            get { return EnableActuatorStrokeLimit ? Math.Min(ActuatorsStrokeLimit, ActuatorsStroke) : ActuatorsStroke; }
        }
        [JsonIgnore]
        public IActuatorStroke Geometry
        {
            get { return _Geometry; }
            set
            {
                if (Equals(_Geometry, value))
                    return;

                // The old geometry is captured before the assignment so that GeometryChanged can
                // unsubscribe from it.
                var _old = Geometry;
                _Geometry = value;
                OnPropertyChanged(nameof(ActuatorsStroke));
                OnPropertyChanged(nameof(HeaveOffsetLimit));
                OnPropertyChanged(nameof(ActuatorsStrokeLimitEffective));
                var _new = Geometry;
                GeometryChanged(_old, _new);
                OnPropertyChanged(nameof(Geometry));
            }
        }
        private void GeometryChanged(IActuatorStroke oldGeometry, IActuatorStroke newGeometry)
        {
            if (oldGeometry != null)
            {
                // Without this, the previous geometry would keep raising notifications on this
                // object and keep it referenced.
                oldGeometry.OnStrokeChanged -= OnStrokeChanged;
            }
            if (newGeometry != null)
            {
                newGeometry.OnStrokeChanged += OnStrokeChanged;
                // Runs the handler at once so listeners pick up the new stroke; the handler
                // ignores the sender.
                OnStrokeChanged(newGeometry?.Geometry, EventArgs.Empty);
            }
        }
        private void OnStrokeChanged(object sender, EventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActuatorsStrokeLimitEffective)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HeaveOffsetLimit)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActuatorsStroke)));
        }
        public double ActuatorsStroke
        {
            // With no geometry, the stroke is 0, which makes the effective limit and
            // HeaveOffsetLimit 0 and so clamps any enabled offset to 0.
            get { return Geometry?.ActuatorsStroke ?? 0; }
        }
        public double ActuatorsStrokeLimit
        {
            get { return _ActuatorsStrokeLimit; }
            set
            {
                if (_ActuatorsStrokeLimit == value) return;
                _ActuatorsStrokeLimit = value;
                OnPropertyChanged(nameof(HeaveOffsetLimit));
                OnPropertyChanged(nameof(HeaveOffset));
                OnPropertyChanged(nameof(ActuatorsStrokeLimitEffective));
                OnPropertyChanged(nameof(ActuatorsStrokeLimit));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
