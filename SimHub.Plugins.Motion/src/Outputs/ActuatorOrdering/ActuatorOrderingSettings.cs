/*
 * Keeps the mapping of an output's actuator channels to motion roles, along with park and test
 * settings, and builds the role lists a UI offers for assignment. Roles is the persisted list.
 * CurrentRoles grows or trims it to MaxActuators from DefaultRoles, numbers each entry and
 * re-subscribes to its events, so reads through it have those side effects. Role, identify and
 * range events from entries become OrderingChanged and PropertyChanged notifications for the
 * derived properties. Role lists are filtered against the geometry reached through OutputSettings,
 * while TryLoadDefaultMapping, SetActuators, ClearMissingRoles and Clear rewrite assignments in
 * place.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using TaltaZa.Extensions;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    /// <summary>
    /// The weaving attribute raises PropertyChanged for auto-properties, and each OnChangedMethod
    /// attribute below also calls OnOrderingChanged when that property changes.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ActuatorOrderingSettings : INotifyPropertyChanged
    {
        #region Actuator mapping

        [JsonIgnore]
        public bool FrozenMapping { get; internal set; } = false;

        /// <summary>
        /// When false, TryLoadDefaultMapping returns without touching any channel.
        /// </summary>
        [JsonIgnore]
        public bool AllowAutoAssign { get; set; } = true;

        /// <summary>
        /// Roles has only a getter, so Json.NET adds serialized entries into the existing
        /// collection; clearing it first keeps a reload from appending to entries already present.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            Roles.Clear();
        }
        /// <summary>
        /// Private but persisted. Read it through CurrentRoles, which resizes and wires it, or
        /// through GetCurrentRolesLight, which does neither.
        /// </summary>
        [JsonProperty]
        private ObservableCollection<ActuatorRoleAssignment> Roles { get; } = new ObservableCollection<ActuatorRoleAssignment>();

        #endregion

        #region Actuator parking

        /// <summary>
        /// Backing values for the JsonIgnore test properties, so every new instance starts with
        /// these defaults.
        /// </summary>
        private double _testingAmplitude = 2;
        private double _beltTestingAmplitude = 10;
        private double _testingFrequency = 2;

        #endregion

        /// <summary>
        /// New channel slots take roles from defaultRoles by index. allowParkPosition is fixed
        /// here, because the AllowParkPosition setter is private.
        /// </summary>
        public ActuatorOrderingSettings(int maxActuators, List<ActuatorRole> defaultRoles, OutputSettingsBase outputSettings, bool allowParkPosition)
        {
            MaxActuators = maxActuators;
            DefaultRoles = defaultRoles;
            OutputSettings = outputSettings;
            AllowParkPosition = allowParkPosition;
        }

        /// <summary>
        /// There is no initializer, so an instance built in code starts false; only a load whose
        /// JSON lacks the property gets true. Changes raise OrderingChanged.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DefaultValue(true)] // Set to default to true for backwards compatibility where there were no ConfigurationDone property.
        [OnChangedMethod(nameof(OnOrderingChanged))]
        public bool ConfigurationDone { get; set; }

        /// <summary>
        /// True only when at least one channel has a role other than None and configuration is
        /// marked done. Reading it goes through CurrentRoles and may resize Roles.
        /// </summary>
        [JsonIgnore]
        public bool ConfigurationDoneAndNotEmpty => HasMappings && ConfigurationDone;

        /// <summary>
        /// An output with no channels (MaxActuators 0) never reports incomplete setup.
        /// </summary>
        [JsonIgnore]
        public bool ConfigurationIncomplete => !ConfigurationDone && MaxActuators > 0;

        [JsonIgnore]
        public bool HasMappings => CurrentRoles.Any(i => i.Role != ActuatorRole.None);

        /// <summary>
        /// Leaves MaxActuators at 0, DefaultRoles unset and AllowParkPosition false, so reading
        /// CurrentRoles trims Roles to empty and the park settings are not serialized.
        /// </summary>
        public ActuatorOrderingSettings(OutputSettingsBase outputSettings)
        {
            OutputSettings = outputSettings;
        }

        /// <summary>
        /// Raised by woven changes to ConfigurationDone, MaxActuators and DefaultRoles, and by role
        /// or range changes on any subscribed entry.
        /// </summary>
        public event EventHandler OrderingChanged;

        private void OnOrderingChanged()
        {
            OrderingChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Actuator parking

        /// <summary>
        /// Stored even when park positions are not allowed; UseParkPositionEx is the gated view.
        /// </summary>
        public bool UseParkPosition { get; set; } = false;

        public int ParkDuration { get; set; } = 5000;

        /// <summary>
        /// The getter is false whenever AllowParkPosition is false. The setter compares against
        /// that gated value, so with parking not allowed, setting true still writes UseParkPosition
        /// = true, yet reading stays false.
        /// </summary>
        [JsonIgnore]
        public bool UseParkPositionEx
        {
            get => AllowParkPosition && UseParkPosition;
            set
            {
                if (UseParkPositionEx == value)
                    return;
                UseParkPosition = value;
            }
        }

        /// <summary>
        /// Json.NET's ShouldSerialize convention: the value is written only when parking is
        /// allowed, and otherwise a load keeps the 5000 default.
        /// </summary>
        public bool ShouldSerializeParkDuration()
        {
            return AllowParkPosition;
        }

        public bool ShouldSerializeUseParkPosition()
        {
            return AllowParkPosition;
        }
        #endregion Actuator parking

        #region Axis role

        private static IReadOnlyList<ActuatorRole> beltRoles = new List<ActuatorRole>()
        {
            ActuatorRole.BeltCenter,
            ActuatorRole.BeltLeft,
            ActuatorRole.BeltRight
        }.AsReadOnly();

        /// <summary>
        /// Every enum value except the three belt roles, None included. It is declared after
        /// beltRoles, which its filter reads during static initialization.
        /// </summary>
        private static IReadOnlyList<ActuatorRole> nonBeltRoles = new List<ActuatorRole>(
                                                                                        ((ActuatorRole[])Enum.GetValues(typeof(ActuatorRole))).Where(
                                                                                            r => !beltRoles.Contains(r))
                                                                                        ).AsReadOnly();

        /// <summary>
        /// Ranks roles when sorting: None first, then these, then all others.
        /// </summary>
        private static IReadOnlyList<ActuatorRole> primaryRoles = new List<ActuatorRole>
        {
            ActuatorRole.LinearCornerFrontLeft,
            ActuatorRole.LinearCornerFrontRight,
            ActuatorRole.LinearCornerRearLeft,
            ActuatorRole.LinearCornerRearRight,
            ActuatorRole.LinearFrontCenter,
            ActuatorRole.LinearRearCenter,
            ActuatorRole.LinearSideLeft,
            ActuatorRole.LinearSideRight,
            ActuatorRole.SixDOFsHexapodFrontRight,
            ActuatorRole.SixDOFsHexapodMiddleRight,
            ActuatorRole.SixDOFsHexapodRearRight,
            ActuatorRole.SixDOFsHexapodFrontLeft,
            ActuatorRole.SixDOFsHexapodMiddleLeft,
            ActuatorRole.SixDOFsHexapodRearLeft,
        }.AsReadOnly();

        /// <summary>
        /// Both entries also appear in primaryRoles.
        /// </summary>
        private static IReadOnlyList<ActuatorRole> secondaryRoles = new List<ActuatorRole>
        {
            ActuatorRole.LinearSideLeft,
            ActuatorRole.LinearSideRight,
        }.AsReadOnly();

        /// <summary>
        /// Sorts with key 0 for None, 1 for primary and 2 for the rest. OrderBy is stable, so enum
        /// order holds within each rank. The result is then filtered to the geometry's output axes.
        /// With no reachable geometry, every role is kept, and None is never filtered out. Returns
        /// a new list on each read.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<KeyValuePair<ActuatorRole, string>> PossibleRoles
        {
            get
            {
                var primaryRoles = GetPrimaryRoles();
                var roles = EnumToCollectionConverter
                    .GetEnumValues<ActuatorRole>()
                    .OrderBy(i => i.Key == ActuatorRole.None ? 0 : primaryRoles.Contains(i.Key) ? 1 : 2);
                var geometryAxis = OutputSettings?.Output?.MotionDevice?.Geometry?.GetOutputAxis().ToList();
                var availableRoles = roles.Where(i => i.Key == ActuatorRole.None
                                                      || (geometryAxis == null || geometryAxis.Contains(i.Key)));
                return availableRoles.ToList();
            }
        }
        /// <summary>
        /// Same as PossibleRoles but ranks by the two side roles. It still filters against the same
        /// Geometry, not the secondary geometry.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<KeyValuePair<ActuatorRole, string>> PossibleRolesSecondary
        {
            get
            {
                var secondaryRoles = GetSecondaryRoles();
                var roles = EnumToCollectionConverter
                    .GetEnumValues<ActuatorRole>()
                    .OrderBy(i => i.Key == ActuatorRole.None ? 0 : secondaryRoles.Contains(i.Key) ? 1 : 2);
                var geometryAxis = OutputSettings?.Output?.MotionDevice?.Geometry?.GetOutputAxis().ToList();
                var availableRoles = roles.Where(i => i.Key == ActuatorRole.None
                                                      || (geometryAxis == null || geometryAxis.Contains(i.Key)));
                return availableRoles.ToList();
            }
        }
        /// <summary>
        /// Finds the enum member by its name. A value with no matching member yields no member and
        /// so returns false.
        /// </summary>
        public static bool HasAttribute<TAttribute>(Enum value) where TAttribute : Attribute =>
        value.GetType().GetMember(value.ToString()).FirstOrDefault()?.GetCustomAttribute<TAttribute>() != null;

        /// <summary>
        /// Builds a new grouped list on each read. Header rows are flagged true in the third
        /// argument and carry cast numeric roles. Real rows carry MotionTarget.Secondary only in
        /// the secondary groups. The last argument is true for configured axes and false for
        /// unconfigured ones and for None.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<AxisRoleItem> AvailableRoles
        {
            get
            {
                var roles = ActuatorRoleMeta.GetOrderedRolesWithDescription();
                var primaryRoles = GetPrimaryRoles();
                var secondaryRoles = GetSecondaryRoles();

                // A null primary axis list makes every assignable role count as configured and
                // none as unconfigured. The secondary list falls back to empty, so without a
                // secondary geometry no secondary role is configured, and the side roles below 100
                // all land in the unconfigured secondary group.
                var geometryAxes = OutputSettings?.Output?.MotionDevice?.GetGeometry(MotionTarget.Primary)?.GetOutputAxis()?.ToList();
                var secondarygeometryAxes = OutputSettings?.Output?.MotionDevice?.GetGeometry(MotionTarget.Secondary)?.GetOutputAxis()?.ToList() ?? new List<ActuatorRole>();

                // Only members marked CanBeAssigned are offered, ordered None, primary, then the
                // rest.
                var assignableRoles = roles.Where(i => HasAttribute<CanBeAssigned>(i.Key)).OrderBy(role => role.Key == ActuatorRole.None ? 0 : primaryRoles.Contains(role.Key) ? 1 : 2).ToList();
                var secondaryRolesList = roles.Where(i => HasAttribute<CanBeAssigned>(i.Key) && secondaryRoles.Contains(i.Key)).OrderBy(role => role.Key == ActuatorRole.None ? 0 : primaryRoles.Contains(role.Key) ? 1 : 2).ToList();

                var configuredRoles = assignableRoles.Where(role => role.Key != ActuatorRole.None && (geometryAxes == null || geometryAxes.Contains(role.Key))).ToList();
                // Roles whose numeric value is 100 or more are never listed as unconfigured.
                var unused = assignableRoles.Where(role => role.Key != ActuatorRole.None && geometryAxes != null && !geometryAxes.Contains(role.Key) && (int)role.Key < 100).ToList();

                var secondaryConfiguredRoles = secondaryRolesList.Where(role => role.Key != ActuatorRole.None && (secondarygeometryAxes == null || secondarygeometryAxes.Contains(role.Key))).ToList();
                var secondaryUnused = secondaryRolesList.Where(role => role.Key != ActuatorRole.None && secondarygeometryAxes != null && !secondarygeometryAxes.Contains(role.Key) && (int)role.Key < 100).ToList();

                // Always starts with the unassigned header, the "Unused actuator" row for None,
                // and the primary configured header.
                var availableRoles = new ObservableCollection<AxisRoleItem>
                {
                    new AxisRoleItem("-- Unassigned actuator --", (ActuatorRole)99999, true, MotionTarget.Primary, true),

                    new AxisRoleItem("Unused actuator", ActuatorRole.None, false, MotionTarget.Primary, false),

                    new AxisRoleItem("-- Configured axis (Primary) --", (ActuatorRole)99998, true, MotionTarget.Primary, true),

                };

                foreach (var role in configuredRoles)
                {
                    availableRoles.Add(new AxisRoleItem(role.Value, role.Key, false, MotionTarget.Primary, true));
                }

                // The secondary section and its header appear only when a secondary role is
                // configured.
                if (secondaryConfiguredRoles.Any())
                {
                    availableRoles.Add(new AxisRoleItem("-- Configured axis (Secondary) --", (ActuatorRole)199998, true, MotionTarget.Primary, true));
                    foreach (var role in secondaryConfiguredRoles)
                    {
                        availableRoles.Add(new AxisRoleItem($"Secondary {role.Value}", role.Key, false, MotionTarget.Secondary, true));
                    }
                }

                // This header is added even when no unconfigured primary role follows it.
                availableRoles.Add(new AxisRoleItem("-- Unconfigured axis (Primary) --", (ActuatorRole)99997, true, MotionTarget.Primary, true));
                foreach (var role in unused)
                {
                    availableRoles.Add(new AxisRoleItem(role.Value, role.Key, false, MotionTarget.Primary, false));
                }

                if (secondaryUnused.Any())
                {
                    availableRoles.Add(new AxisRoleItem("-- Unconfigured axis (Secondary) --", (ActuatorRole)100998, true, MotionTarget.Primary, true));
                    foreach (var role in secondaryUnused)
                    {
                        availableRoles.Add(new AxisRoleItem($"Secondary {role.Value}", role.Key, false, MotionTarget.Secondary, false));
                    }
                }

                return availableRoles;
            }
        }

        #endregion

        #region Availability and conversion of roles
        public static IReadOnlyList<ActuatorRole> GetSecondaryRoles()
        {
            return secondaryRoles;
        }
        public static IReadOnlyList<ActuatorRole> GetPrimaryRoles()
        {
            return primaryRoles;
        }
        public static IReadOnlyList<ActuatorRole> GetBeltRoles()
        {
            return beltRoles;
        }
        public static IReadOnlyList<ActuatorRole> GetNonBeltRoles()
        {
            return nonBeltRoles;
        }

        /// <summary>
        /// Matches each value to its field by name and keeps those carrying TAttribute.
        /// </summary>
        private static TEnum[] GetEnumValuesWithAttribute<TEnum, TAttribute>() where TEnum : Enum where TAttribute : Attribute
        {
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Where(
                value =>
                    {
                        TAttribute attribute = typeof(TEnum).GetField(value.ToString())?.GetCustomAttribute<TAttribute>();
                        return attribute != null;
                    })
                .ToArray();
        }

        public static List<ActuatorRole> GetDirectionSensitiveRoles()
        {
            return GetEnumValuesWithAttribute<ActuatorRole, DirectionSensitiveRoleAttribute>().ToList();
        }
        #endregion

        #region Active roles
        /// <summary>
        /// Returns Roles as stored, without resizing, renumbering or subscribing, so its count can
        /// differ from MaxActuators.
        /// </summary>
        public ObservableCollection<ActuatorRoleAssignment> GetCurrentRolesLight()
        {
            return Roles;
        }

        [JsonIgnore]
        public ObservableCollection<ActuatorRoleAssignment> CurrentRoles
        {
            // Every read resizes Roles, numbers entries from 1, and removes each handler before
            // adding it back. Repeated reads therefore leave exactly one handler per event on
            // every entry.
            get
            {
                UpdateRoleCollection();
                int i = 0;
                foreach (var role in Roles)
                {
                    i++;
                    role.OutputNumber = i;
                    role.RoleChanged -= Role_RoleChanged;
                    role.RoleChanged += Role_RoleChanged;
                    role.IdentifyChanged -= Role_IdentifyChanged;
                    role.IdentifyChanged += Role_IdentifyChanged;
                    role.RangeChanged -= Role_RangeChanged;
                    role.RangeChanged += Role_RangeChanged;
                }

                return Roles;
            }
        }

        /// <summary>
        /// Lazy: each enumeration reads CurrentRoles again.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ActuatorRoleAssignment> AssignedRoles => CurrentRoles.Where(i => i.Role != ActuatorRole.None);

        /// <summary>
        /// For example, 8 channels with 3 assigned gives "3/8 channels mapped ".
        /// </summary>
        [JsonIgnore]
        public string UnusedChannelsString => $"{CurrentRoles.Where(i => i.Role != ActuatorRole.None).Count()}/{CurrentRoles.Count} channels mapped ";

        /// <summary>
        /// Example: with MaxActuators 4 and 2 entries, slots for DefaultRoles[2] and [3] are added,
        /// falling back to the default value where the list is shorter. Shrinking removes from the
        /// end, so lower channels keep their assignments.
        /// </summary>
        private void UpdateRoleCollection()
        {
            // Update number of roles
            if (Roles.Count != MaxActuators)
            {
                while (Roles.Count < MaxActuators)
                {
                    Roles.Add(new ActuatorRoleAssignment(DefaultRoles.ItemAtIndexOrDefault(Roles.Count)));
                }

                while (Roles.Count > MaxActuators)
                {
                    Roles.RemoveAt(Roles.Count - 1);
                }
            }
        }
        private void Role_RangeChanged(object sender, EventArgs e)
        {
            OrderingChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Makes Identify exclusive: switching one entry on switches all others off, and switching
        /// one off changes nothing else. If clearing Identify raises this event again, those calls
        /// see false and do nothing.
        /// </summary>
        private void Role_IdentifyChanged(object sender, EventArgs e)
        {
            if ((sender as ActuatorRoleAssignment).Identify)
            {
                foreach (var role in CurrentRoles)
                {
                    if (role != sender)
                    {
                        role.Identify = false;
                    }
                }
            }
        }

        /// <summary>
        /// A change raises OrderingChanged but reaches Roles only on the next CurrentRoles read.
        /// </summary>
        [JsonIgnore]
        [OnChangedMethod(nameof(OnOrderingChanged))]
        public int MaxActuators { get; protected set; }

        [JsonIgnore]
        public OutputSettingsBase OutputSettings { get; }

        /// <summary>
        /// Private and without JsonProperty, so it is not persisted. Changes raise OrderingChanged.
        /// </summary>
        [OnChangedMethod(nameof(OnOrderingChanged))]
        private List<ActuatorRole> DefaultRoles { get; set; }
        #endregion

        /// <summary>
        /// Affects only slots added later by UpdateRoleCollection; existing channels keep their
        /// roles.
        /// </summary>
        public void RemoveDefaultRoles()
        {
            DefaultRoles = new List<ActuatorRole>();
        }

        public ActuatorRole[] GetDefaultRoles()
        {
            return DefaultRoles.ToArray();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// The weaving cannot see that these computed properties depend on entry roles, so their
        /// names are raised explicitly.
        /// </summary>
        private void Role_RoleChanged(object sender, EventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ConfigurationDoneAndNotEmpty"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasMappings"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AssignedRoles"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnusedChannelsString"));

            OrderingChanged?.Invoke(this, new EventArgs());
        }

        internal void UpdateAvailableRoles()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AvailableRoles"));
        }

        /// <summary>
        /// Clearing ConfigurationDone raises OrderingChanged. Each stored channel is then flagged
        /// RoleMissing when its role is absent from PossibleRoles. It iterates Roles directly, so
        /// nothing is resized here.
        /// </summary>
        internal void ResetSetupWarnings()
        {
            ConfigurationDone = false;
            var availableRoles = PossibleRoles.ToList();
            foreach (var item in Roles)
            {
                if (availableRoles.Any(i => i.Key == item.Role))
                {
                    item.RoleMissing = false;
                }
                else
                {
                    item.RoleMissing = true;
                }
            }
        }

        /// <summary>
        /// Groups are tried in a fixed order, and a group is taken only if all its roles are still
        /// available. Taken roles are removed, so overlapping groups that come later fail. Example:
        /// the four corners plus LinearRearCenter take RearCenter, FrontLeft and FrontRight. The
        /// four-corner group then fails, and RearLeft and RearRight stay unassigned.
        /// </summary>
        internal void TryLoadDefaultMapping(IEnumerable<ActuatorRole> roles, ICompositeGeometry newGeometry)
        {
            if (!AllowAutoAssign)
                return;

            // Default positioning of roles from which roles will be selected if available
            var target = new List<(ActuatorRole role, bool reverse)>();
            // Works on a copy, so the caller's sequence is not changed. Remove drops one
            // occurrence, so a duplicated role can satisfy a later group.
            var remaining = new List<ActuatorRole>(roles);

            bool TryTakeGroup(params ActuatorRole[] group)
            {
                if (group.All(i => remaining.Contains(i)))
                {
                    foreach (var role in group)
                    {
                        target.Add((role, false));
                        remaining.Remove(role);
                    }

                    return true;
                }

                return false;
            }
            bool TryTakeGroup2(params (ActuatorRole role, bool reverse)[] group)
            {
                if (group.All(i => remaining.Contains(i.role)))
                {
                    foreach (var role in group)
                    {
                        target.Add(role);
                        remaining.Remove(role.role);
                    }

                    return true;
                }

                return false;
            }

            TryTakeGroup(ActuatorRole.LinearRearCenter,
                         ActuatorRole.LinearCornerFrontLeft,
                         ActuatorRole.LinearCornerFrontRight);
            TryTakeGroup(ActuatorRole.LinearFrontCenter,
                         ActuatorRole.LinearCornerRearRight,
                         ActuatorRole.LinearCornerRearLeft);
            TryTakeGroup(ActuatorRole.LinearCornerRearLeft,
                         ActuatorRole.LinearCornerFrontLeft,
                         ActuatorRole.LinearCornerFrontRight,
                         ActuatorRole.LinearCornerRearRight);
            TryTakeGroup(ActuatorRole.LinearSideLeft,
                         ActuatorRole.LinearSideRight);
            TryTakeGroup(ActuatorRole.SixDOFsHexapodFrontRight,
                         ActuatorRole.SixDOFsHexapodMiddleRight,
                         ActuatorRole.SixDOFsHexapodRearRight,
                         ActuatorRole.SixDOFsHexapodRearLeft,
                         ActuatorRole.SixDOFsHexapodMiddleLeft,
                         ActuatorRole.SixDOFsHexapodFrontLeft);
            // With RearTractionLoss, FrontTractionLoss and SurgeAxis all present, this group takes
            // all three, and the smaller traction and surge groups below then fail.
            TryTakeGroup(ActuatorRole.RearTractionLoss,
                         ActuatorRole.SurgeAxis,
                         ActuatorRole.FrontTractionLoss);
            TryTakeGroup(ActuatorRole.RearTractionLoss,
                         ActuatorRole.FrontTractionLoss);
            TryTakeGroup(ActuatorRole.SingleTractionLoss,
                         ActuatorRole.SurgeAxis);
            TryTakeGroup(ActuatorRole.SurgeAxis);
            TryTakeGroup(ActuatorRole.SwayAxis);
            TryTakeGroup(ActuatorRole.PitchAxis);
            TryTakeGroup(ActuatorRole.RollAxis);
            TryTakeGroup(ActuatorRole.YawAxis);
            TryTakeGroup(ActuatorRole.BeltCenter);
            TryTakeGroup(ActuatorRole.BeltLeft);
            TryTakeGroup(ActuatorRole.BeltRight);

            // Channel i gets the i-th taken role. Channels beyond the taken list get None without
            // reversing, and taken roles beyond the channel count are dropped.
            var axis = CurrentRoles;
            for (int i = 0; i < axis.Count; i++)
            {
                var roleAndReverse = target.ItemAtIndexOrDefault(i, (ActuatorRole.None, false));
                axis[i].Role = roleAndReverse.Item1;
                axis[i].ReverseDirection = roleAndReverse.Item2;
            }
        }

        /// <summary>
        /// Each channel whose role is not in rolessource becomes None with reversal cleared.
        /// </summary>
        internal void ClearMissingRoles(IEnumerable<ActuatorRole> rolessource)
        {
            foreach (var role in CurrentRoles)
            {
                if (!rolessource.Contains(role.Role))
                {
                    role.Role = ActuatorRole.None;
                    role.ReverseDirection = false;
                }
            }
        }

        /// <summary>
        /// Channel i takes actuatorRoles[i] or the default past its end. Extra roles are ignored,
        /// and every channel's reversal is cleared.
        /// </summary>
        internal void SetActuators(params ActuatorRole[] actuatorRoles)
        {
            var axis = CurrentRoles;
            for (int i = 0; i < axis.Count; i++)
            {
                axis[i].Role = actuatorRoles.ItemAtIndexOrDefault(i);
                axis[i].ReverseDirection = false;
            }
        }

        /// <summary>
        /// Resets every channel and turns park use off, but leaves ConfigurationDone and
        /// DefaultRoles as they are.
        /// </summary>
        internal void Clear()
        {
            var axis = CurrentRoles;
            foreach (var ax in axis)
            {
                ax.Role = ActuatorRole.None;
                ax.ReverseDirection = false;
                ax.ParkPosition = 50.0;
            }
            UseParkPosition = false;
        }

        /// <summary>
        /// Test settings are not persisted; they reset to the field defaults with every new
        /// instance.
        /// </summary>
        [JsonIgnore]
        public double TestingAmplitude
        {
            get => _testingAmplitude;
            set
            {
                if (_testingAmplitude == value)
                    return;
                _testingAmplitude = value;
            }
        }

        [JsonIgnore]
        public double BeltTestingAmplitude
        {
            get => _beltTestingAmplitude;
            set
            {
                if (_beltTestingAmplitude == value)
                    return;
                _beltTestingAmplitude = value;
            }
        }

        [JsonIgnore]
        public double TestingFrequency
        {
            get => _testingFrequency;
            set
            {
                if (_testingFrequency == value)
                    return;
                _testingFrequency = value;
            }
        }

        private bool _allowParkPosition;

        /// <summary>
        /// Set only by the first constructor; it gates UseParkPositionEx and the serialization of
        /// the park settings.
        /// </summary>
        [JsonIgnore]
        public bool AllowParkPosition
        {
            get { return _allowParkPosition; }
            private set
            {
                if (_allowParkPosition == value)
                    return;
                _allowParkPosition = value;
            }
        }
    }
}
