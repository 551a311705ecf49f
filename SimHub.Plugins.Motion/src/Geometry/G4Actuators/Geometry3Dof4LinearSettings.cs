/*
 * Holds the editable geometry settings for a rig driven by four linear actuators: frame length and
 * widths, actuator stroke and limit, safety ranges, speed filters, center of rotation and seat
 * offset. Every setter returns early on an unchanged value; otherwise it stores the value and
 * raises PropertyChanged for itself and for each derived read-only value that depends on it, so
 * bound views refresh. The stroke limit and center of rotation live in owned sub-objects, and the
 * constructor forwards their change notifications into capacity refreshes. Pitch, roll and heave
 * capacities are derived from half the effective stroke, and Upgrade migrates settings saved
 * before version 2.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using System;
using System.Linq;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators
{
    public class Geometry3Dof4LinearSettings : AxisLimitingGeometrySettingsBase, IActuatorSafetyRange, IActuatorStroke, ILinearActuatorSpeedLimit
    {
        public SixDofsMotionCompensationSettings MotionCompensationSettings { get; } = new SixDofsMotionCompensationSettings();

        [IgnoreSettingsAutoApply]
        public double PitchOffset { get => _pitchOffset; set { if (_pitchOffset == value) return; _pitchOffset = value; RaisePropertyChanged(nameof(PitchOffset)); } }
        [IgnoreSettingsAutoApply]
        public double RollOffset { get => _rollOffset; set { if (_rollOffset == value) return; _rollOffset = value; RaisePropertyChanged(nameof(RollOffset)); } }

        /// <summary>
        /// When true, the front width falls back to RigWidth whatever SeparateWidth holds, and
        /// RigWidthFront and SeparateWidth are left out of JSON output; it is only settable from
        /// inside the assembly.
        /// </summary>
        [JsonIgnore]
        public bool LockSeparateWidth { get => _lockSeparateWidth; internal set { if (_lockSeparateWidth == value) return; _lockSeparateWidth = value; RaisePropertyChanged(nameof(ActualFrontWidth)); RaisePropertyChanged(nameof(MaxRigWidth)); RaisePropertyChanged(nameof(RollCapacity)); RaisePropertyChanged(nameof(LockSeparateWidth)); } }

        public CenterOfRotationOffset CenterOfRotationOffset { get; } = new CenterOfRotationOffset();

        public Geometry3Dof4LinearSettings()
        {
            // Any center-of-rotation change moves the pitch and roll levers, so both capacities
            // are refreshed, and the geometry is asked to reapply settings only if one is
            // attached.
            CenterOfRotationOffset.PropertyChanged += (s, e) => {
                    RaisePropertyChanged(nameof(PitchCapacity));
                    RaisePropertyChanged(nameof(RollCapacity));
                    Geometry?.ApplySettings();
            };
            // The back-reference is assigned before subscribing, so the sub-object can reach this
            // instance from the start.
            ActuatorStrokeLimitAndOffset.Geometry = this;
            ActuatorStrokeLimitAndOffset.PropertyChanged += ActuatorStrokeLimitAndOffset_PropertyChanged;
        }

        /// <summary>
        /// All three capacities divide by the effective stroke, so any change to the limit or
        /// offset object refreshes them together.
        /// </summary>
        private void ActuatorStrokeLimitAndOffset_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(PitchCapacity));
            RaisePropertyChanged(nameof(RollCapacity));
            RaisePropertyChanged(nameof(HeaveCapacity));
        }

        /// <summary>
        /// The pitch capacity and seat distances all use RigLength / 2, so each is re-raised.
        /// </summary>
        public double RigLength { get => _rigLength; set { if (_rigLength == value) return; _rigLength = value; RaisePropertyChanged(nameof(PitchCapacity)); RaisePropertyChanged(nameof(MotionCompensationOffsetFromFront)); RaisePropertyChanged(nameof(SeatFromFront)); RaisePropertyChanged(nameof(SeatFromRear)); RaisePropertyChanged(nameof(RigLength)); } }
        public double RigWidth { get => _rigWidth; set { if (_rigWidth == value) return; _rigWidth = value; RaisePropertyChanged(nameof(ActualRearWidth)); RaisePropertyChanged(nameof(ActualFrontWidth)); RaisePropertyChanged(nameof(MaxRigWidth)); RaisePropertyChanged(nameof(RollCapacity)); RaisePropertyChanged(nameof(RigWidth)); } }
        [JsonIgnore]
        public double ActualRearWidth => RigWidth;
        [JsonIgnore]
        public double ActualFrontWidth => SeparateWidth && !LockSeparateWidth ? RigWidthFront : RigWidth;
        /// <summary>
        /// Newtonsoft.Json calls these ShouldSerialize methods by naming convention, so a locked
        /// width never writes its front-width fields.
        /// </summary>
        public bool ShouldSerializeRigWidthFront() {  return !LockSeparateWidth; }
        public bool ShouldSerializeSeparateWidth() {  return !LockSeparateWidth; }
        [JsonIgnore]
        public double MaxRigWidth => Math.Max(RigWidth, (SeparateWidth && !LockSeparateWidth) ? RigWidthFront : RigWidth);

        public double RigWidthFront { get => _rigWidthFront; set { if (_rigWidthFront == value) return; _rigWidthFront = value; RaisePropertyChanged(nameof(ActualFrontWidth)); RaisePropertyChanged(nameof(MaxRigWidth)); RaisePropertyChanged(nameof(RollCapacity)); RaisePropertyChanged(nameof(RigWidthFront)); } }
        public bool SeparateWidth { get => _separateWidth; set { if (_separateWidth == value) return; _separateWidth = value; RaisePropertyChanged(nameof(ActualFrontWidth)); RaisePropertyChanged(nameof(MaxRigWidth)); RaisePropertyChanged(nameof(RollCapacity)); RaisePropertyChanged(nameof(SeparateWidth)); } }

        /// <summary>
        /// Raises the OnStrokeChanged event before its own PropertyChanged.
        /// </summary>
        public double ActuatorsStroke { get => _actuatorsStroke; set { if (_actuatorsStroke == value) return; _actuatorsStroke = value; OnActuatorStrokeChanged(); RaisePropertyChanged(nameof(ActuatorsStroke)); } }
        /// <summary>
        /// The flag is stored in ActuatorStrokeLimitAndOffset, so both the comparison and the write
        /// go through that object.
        /// </summary>
        public bool EnableActuatorStrokeLimit { get => ActuatorStrokeLimitAndOffset.EnableActuatorStrokeLimit; 
            set { if (EnableActuatorStrokeLimit == value) return; ActuatorStrokeLimitAndOffset.EnableActuatorStrokeLimit = value; RaisePropertyChanged(nameof(EnableActuatorStrokeLimit)); } 
        }
        public ActuatorStrokeLimitAndOffset ActuatorStrokeLimitAndOffset { get; } = new ActuatorStrokeLimitAndOffset();
        public event EventHandler OnStrokeChanged;
        private void OnActuatorStrokeChanged()
        {
            OnStrokeChanged?.Invoke(this, EventArgs.Empty);
        }
        public double ActuatorSafetyRangePercent { get => _actuatorSafetyRangePercent; set { if (_actuatorSafetyRangePercent == value) return; _actuatorSafetyRangePercent = value; RaisePropertyChanged(nameof(ActuatorSafetyRangePercent)); } }
        public double ActuatorSafetyRangePredictionPercent { get => _actuatorSafetyRangePredictionPercent; set { if (_actuatorSafetyRangePredictionPercent == value) return; _actuatorSafetyRangePredictionPercent = value; RaisePropertyChanged(nameof(ActuatorSafetyRangePredictionPercent)); } }

        public double ActuatorsSpikeFilterMmPerSecond { get => _actuatorsSpikeFilterMmPerSecond; set { if (_actuatorsSpikeFilterMmPerSecond == value) return; _actuatorsSpikeFilterMmPerSecond = value; RaisePropertyChanged(nameof(TypicalTimeUpToDown)); RaisePropertyChanged(nameof(ActuatorsSpikeFilterMmPerSecond)); } }
        [JsonIgnore]
        public string TypicalTimeUpToDown => "On a platform using 150mm actuators, this means it will take " + (150 / ActuatorsSpikeFilterMmPerSecond).ToString("0.0") + "s to complete the travel from the full down to the full up position.";
        public double ActuatorsSpikeFilterDegreesPerSecond { get => _actuatorsSpikeFilterDegreesPerSecond; set { if (_actuatorsSpikeFilterDegreesPerSecond == value) return; _actuatorsSpikeFilterDegreesPerSecond = value; RaisePropertyChanged(nameof(ActuatorsSpikeFilterDegreesPerSecond)); } }

        /// <summary>
        /// Writes through to the shared limit object, then refreshes every capacity that depends on
        /// the effective stroke.
        /// </summary>
        public double ActuatorsStrokeLimit { get => ActuatorStrokeLimitAndOffset.ActuatorsStrokeLimit; 
            set { if (ActuatorsStrokeLimit == value) return; ActuatorStrokeLimitAndOffset.ActuatorsStrokeLimit = value; RaisePropertyChanged(nameof(PitchCapacity)); RaisePropertyChanged(nameof(RollCapacity)); RaisePropertyChanged(nameof(HeaveCapacity)); RaisePropertyChanged(nameof(ActuatorsStrokeLimit)); } 
        }
        [JsonIgnore]
        public double PitchCapacity => 90 - RadiansToDegrees(Math.Atan((RigLength / 2 + Math.Abs(CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset())) / (ActuatorStrokeLimitAndOffset.ActuatorsStrokeLimitEffective / 2)));
        [JsonIgnore]
        public double RollCapacity => 90 - RadiansToDegrees(Math.Atan((MaxRigWidth / 2 + Math.Abs(CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset())) / (ActuatorStrokeLimitAndOffset.ActuatorsStrokeLimitEffective / 2)));
        [JsonIgnore]
        public double HeaveCapacity => ActuatorStrokeLimitAndOffset.ActuatorsStrokeLimitEffective / 2;
        private static double RadiansToDegrees(double radians)
        {
            return radians * (180 / Math.PI);
        }

        /// <summary>
        /// Kept only as a pass-through to CenterOfRotationOffset, so values read from older
        /// settings land in the shared object.
        /// </summary>
        [Obsolete]
        public double CenterOfRotationRightOffset { get => CenterOfRotationOffset.CenterOfRotationRightOffset; set { if (CenterOfRotationRightOffset == value) return; CenterOfRotationOffset.CenterOfRotationRightOffset = value; RaisePropertyChanged(nameof(CenterOfRotationRightOffset)); } }
        [Obsolete]
        public double CenterOfRotationFrontOffset { get => CenterOfRotationOffset.CenterOfRotationFrontOffset; set { if (CenterOfRotationFrontOffset == value) return; CenterOfRotationOffset.CenterOfRotationFrontOffset = value; RaisePropertyChanged(nameof(CenterOfRotationFrontOffset)); } }

        /// <summary>
        /// Distance of the seat from the platform center toward the front, in mm. Every seat
        /// description depends on it.
        /// </summary>
        public double MotionCompensationRearOffset { get => _motionCompensationRearOffset; set { if (_motionCompensationRearOffset == value) return; _motionCompensationRearOffset = value; RaisePropertyChanged(nameof(MotionCompensationOffsetFromFront)); RaisePropertyChanged(nameof(SeatFromFront)); RaisePropertyChanged(nameof(SeatFromRear)); RaisePropertyChanged(nameof(SeatFromCenter)); RaisePropertyChanged(nameof(MotionCompensationRearOffset)); } }

        [JsonIgnore]
        public double MotionCompensationOffsetFromFront { get => Math.Round(RigLength / 2 + MotionCompensationRearOffset); set { if (MotionCompensationOffsetFromFront == value) return; MotionCompensationRearOffset = value - RigLength / 2; RaisePropertyChanged(nameof(MotionCompensationOffsetFromFront)); } }
        [JsonIgnore]
        public string SeatFromFront => string.Format("Seat is {0:0}mm away from front actuators", RigLength / 2 + MotionCompensationRearOffset);
        [JsonIgnore]
        public string SeatFromRear => string.Format("Seat is {0:0}mm away from rear actuators", RigLength / 2 - MotionCompensationRearOffset);
        [JsonIgnore]
        public string SeatFromCenter => string.Format("Seat is {0:0}mm beyond the platform center", MotionCompensationRearOffset);

        public bool CustomCenterOfRotation { get => CenterOfRotationOffset.CustomCenterOfRotation; set { if (CustomCenterOfRotation == value) return; CenterOfRotationOffset.CustomCenterOfRotation = value; RaisePropertyChanged(nameof(CustomCenterOfRotation)); } }
        public bool BoundsEasing { get => _boundsEasing; set { if (_boundsEasing == value) return; _boundsEasing = value; RaisePropertyChanged(nameof(BoundsEasing)); } }
        public double VelocityPredictionTimeMs { get => _velocityPredictionTimeMs; set { if (_velocityPredictionTimeMs == value) return; _velocityPredictionTimeMs = value; RaisePropertyChanged(nameof(VelocityPredictionTimeMs)); } }
        public bool HeaveOffsetDirect { get => _heaveOffsetDirect; set { if (_heaveOffsetDirect == value) return; _heaveOffsetDirect = value; RaisePropertyChanged(nameof(HeaveOffsetDirect)); } }

        /// <summary>
        /// Settings saved below version 2 enable the stroke limit only when the stored limit is
        /// shorter than the stroke. Otherwise the limit is disabled and pushed to 99999: stroke 150
        /// with limit 120 stays enabled, while limit 150 becomes disabled. The method always
        /// reports version 2.
        /// </summary>
        protected override int Upgrade(int version)
        {
            if (version < 2)
            {
                EnableActuatorStrokeLimit = ActuatorsStrokeLimit < ActuatorsStroke;
                if (!EnableActuatorStrokeLimit)
                    ActuatorsStrokeLimit = 99999;
            }
            return 2;
        }

        double _pitchOffset, _rollOffset;
        bool _lockSeparateWidth;
        double _rigLength = 1000;
        /// <summary>
        /// Both widths start equal, so turning SeparateWidth on without editing the front width
        /// leaves ActualFrontWidth unchanged.
        /// </summary>
        double _rigWidth = 600, _rigWidthFront = 600;
        bool _separateWidth;
        double _actuatorsStroke = 150;
        double _actuatorSafetyRangePercent = 20;
        double _actuatorSafetyRangePredictionPercent = 5;
        double _actuatorsSpikeFilterMmPerSecond = 500;
        double _actuatorsSpikeFilterDegreesPerSecond = 50;
        double _motionCompensationRearOffset;
        bool _boundsEasing = true;
        double _velocityPredictionTimeMs;
        bool _heaveOffsetDirect = true;
    }

}
