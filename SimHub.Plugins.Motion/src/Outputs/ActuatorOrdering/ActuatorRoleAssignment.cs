/*
 * Holds one actuator output's role and motion target together with its per-output tuning, and
 * tells bound UI and listeners when any of it changes. Every setter returns early when the value
 * is unchanged, so events fire only on real changes. Setters also raise PropertyChanged for the
 * read-only properties computed from them. Only ParkPosition, Role, MotionTarget, RangeLimit and
 * ReverseDirection reach JSON. The rest is runtime state, and CopyFrom moves the persisted set
 * between instances through the setters so listeners still hear each change.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TaltaZa.Extensions;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    public class ActuatorRoleAssignment : INotifyPropertyChanged
    {
        private int _outputNumber;
        private bool _identify;
        /// <summary>
        /// The initializer must match DefaultValue(100d). A limit of 100 is left out of JSON, so on
        /// load the field keeps this value.
        /// </summary>
        private double _rangeLimit = 100;
        /// <summary>
        /// Kept equal to DefaultValue(50d) for the same reason as _rangeLimit: an omitted value
        /// reads back as 50.
        /// </summary>
        private double _parkPosition = 50;
        private IdentificationMode _identificationMode;
        private ActuatorRole _role;
        private MotionTarget _motionTarget;
        private bool _reverseDirection;
        /// <summary>
        /// Written only through OnRoleChanged, so it holds the role in place just before the latest
        /// Role change.
        /// </summary>
        private ActuatorRole _previousRole;
        private double _manualPosition;
        private bool _roleMissing;

        public ActuatorRoleAssignment() { }

        /// <summary>
        /// Goes through the Role setter. If actuatorRole equals the enum's default value, the
        /// setter returns early and PreviousRole is not touched.
        /// </summary>
        public ActuatorRoleAssignment(ActuatorRole actuatorRole)
        {
            Role = actuatorRole;
        }

        public event EventHandler RoleChanged;
        public event EventHandler RangeChanged;

        public event EventHandler IdentifyChanged;

        /// <summary>
        /// Marks the compiler-generated delegate field, so field-based serializers skip the
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnRoleChanged(ActuatorRole oldValue, ActuatorRole newValue)
        {
            // PreviousRole is stored before RoleChanged is raised, so handlers can compare it with
            // the new Role.
            PreviousRole = oldValue;
            RoleChanged?.Invoke(this, EventArgs.Empty);
        }

        public void OnIdentifyChanged()
        {
            IdentifyChanged?.Invoke(this, EventArgs.Empty);
        }
        // ----------------------------
        // BASIC PROPERTIES
        // ----------------------------


        [JsonIgnore]
        public int OutputNumber
        {
            get => _outputNumber;
            set
            {
                if (_outputNumber == value) return;
                _outputNumber = value;
                OnPropertyChanged(nameof(OutputNumber));
            }
        }

        [JsonIgnore]
        public bool Identify
        {
            get => _identify;
            set
            {
                if (_identify == value)
                    return;

                _identify = value;
                // IdentifyChanged runs before the PropertyChanged notification for Identify.
                OnIdentifyChanged();
                OnPropertyChanged(nameof(Identify));
            }
        }

        [JsonPropertyAttribute(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(100d)]
        public double RangeLimit
        {
            get => _rangeLimit;
            set
            {
                // Uses exact double equality, so any tiny difference counts as a change and raises
                // all the notifications below.
                if (_rangeLimit == value)
                    return;
                _rangeLimit = value;
                // Dependent properties are notified first, then RangeChanged, and RangeLimit
                // itself last.
                OnPropertyChanged(nameof(RangeLimitDescription));
                OnPropertyChanged(nameof(IsLimited));
                OnPropertyChanged(nameof(RealManualPosition));
                OnRangeLimitChanged();
                OnPropertyChanged(nameof(RangeLimit));
            }
        }

        [JsonPropertyAttribute(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(50d)]
        public double ParkPosition
        {
            get => _parkPosition;
            set
            {
                if (_parkPosition == value)
                    return;
                _parkPosition = value;
                OnPropertyChanged(nameof(ParkPosition));
            }
        }

        [JsonIgnore]
        public double ParkPositionFromRole
        {
            // Uses the DefaultParkPosition attribute on the role's enum member, or 0 when it has
            // none. ParkPosition is not changed by this.
            get => Role.GetAttributeOfType<DefaultParkPosition>()?.Position ?? 0;
        }

        public void OnRangeLimitChanged()
        {
            RangeChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Copies the persisted data from the clone to the current object
        /// </summary>
        internal void CopyFrom(ActuatorRoleAssignment clone)
        {
            // Copies only the persisted values. OutputNumber, Identify, ManualPosition and the
            // other runtime state stay as they are. Role is set before MotionTarget, so
            // RoleChanged fires while the old target is still in place.
            ParkPosition = clone.ParkPosition;
            Role = clone.Role;
            MotionTarget = clone.MotionTarget;
            RangeLimit = clone.RangeLimit;
            ReverseDirection = clone.ReverseDirection;
        }

        [JsonIgnore]
        public string RangeLimitDescription
        {            
            // Shows half the range limit as a plus/minus span, formatted in the current culture. A
            // limit of 100 gives "+/- 50.0%" and 60 gives "+/- 30.0%".
            get => 
                $"+/- {50.0 * RangeLimit / 100:0.0}%";
        }

        [JsonIgnore]
        public bool IsLimited
        {
            // Any value of 100 or above counts as unlimited.
            get => RangeLimit < 100;
        }

        [JsonIgnore]
        public IdentificationMode IdentificationMode
        {
            get => _identificationMode;
            set
            {
                if (_identificationMode == value)
                    return;

                _identificationMode = value;
                OnPropertyChanged(nameof(IdentificationMode));
            }
        }

        // ----------------------------
        // ROLE + GROUP
        // ----------------------------

        public ActuatorRole Role
        {
            get => _role;
            set
            {
                if (_role == value)
                    return;
                // The old role is captured before the field is overwritten, so OnRoleChanged can
                // pass it on as PreviousRole.
                var currentRole = Role;
                _role = value;
                OnPropertyChanged(nameof(ParkPositionFromRole));
                OnPropertyChanged(nameof(Assignement));
                OnPropertyChanged(nameof(RolePositiveVerb));
                OnPropertyChanged(nameof(IsBelt));
                var newRole = Role;
                // This also sets PreviousRole, which raises its own PropertyChanged before the one
                // for Role.
                OnRoleChanged(currentRole, newRole);
                OnPropertyChanged(nameof(Role));
            }
        }

        // ----------------------------
        // MOTION TARGET
        // ----------------------------

        public MotionTarget MotionTarget
        {
            get => _motionTarget;
            set
            {
                if (_motionTarget == value)
                    return;

                _motionTarget = value;
                // Assignement includes the target, so it is notified on target changes as well as
                // role changes.
                OnPropertyChanged(nameof(Assignement));
                OnPropertyChanged(nameof(MotionTarget));
            }
        }

        [JsonIgnore]
        public (MotionTarget, ActuatorRole) Assignement
        {
            get => (MotionTarget, Role);
            set
            {
                // Compares target and role together. Setting MotionTarget and Role one after
                // another means Assignement may be notified up to three times.
                if (EqualityComparer<(MotionTarget, ActuatorRole)>.Default.Equals(Assignement, value))
                    return;
                MotionTarget = value.Item1;
                Role = value.Item2;

                OnPropertyChanged(nameof(Assignement));
            }
        }

        [JsonIgnore]
        public string RolePositiveVerb
        {
            get
            {
                // A role without DirectionVerbAttribute falls back to ActuatorPositiveVerb.None
                // before EnumLoc.GetDescription turns the verb into text.
                return EnumLoc.GetDescription(Role.GetAttributeOfType<DirectionVerbAttribute>()?.Verb ?? ActuatorPositiveVerb.None);
            }
        }

        [JsonIgnore]
        public bool IsBelt
        {
            // This relies on the belt roles being declared contiguously from BeltLeft to
            // BeltCenter. Any role added inside that range counts as a belt.
            get => Role >= ActuatorRole.BeltLeft && Role <= ActuatorRole.BeltCenter;
        }

        /// <summary>
        /// The default value of false is left out of JSON.
        /// </summary>
        [JsonPropertyAttribute(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool ReverseDirection
        {
            get => _reverseDirection;
            set
            {
                if (_reverseDirection == value)
                    return;
                _reverseDirection = value;
                OnPropertyChanged(nameof(ReverseDirection));
            }
        }

        [JsonIgnore]
        public ActuatorRole PreviousRole
        {
            get => _previousRole;

            set
            {
                if (_previousRole == value)
                    return;
                _previousRole = value;
                OnPropertyChanged(nameof(PreviousRole));
            }
        }

        [JsonIgnore]
        public double ManualPosition
        {
            get => _manualPosition;
            set
            {
                if (_manualPosition == value)
                    return;
                _manualPosition = value;
                // RealManualPosition depends on this value, so it is notified as well.
                OnPropertyChanged(nameof(RealManualPosition));
                OnPropertyChanged(nameof(ManualPosition));
            }
        }

        [JsonIgnore]
        public double RealManualPosition
        {
            // Scales the manual position by the range limit percentage: 80 with a limit of 50
            // gives 40.
            get => ManualPosition * RangeLimit / 100;
        }

        [JsonIgnore]
        public bool RoleMissing
        {
            get => _roleMissing;
            // Only code in the same assembly can flag a role as missing.
            internal set
            {
                if (_roleMissing == value)
                    return;
                _roleMissing = value;
                OnPropertyChanged(nameof(RoleMissing));
            }
        }
    }
}
