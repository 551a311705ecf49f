/*
 * Reads ActuatorRole's enum attributes once, in the static constructor, and builds three lookups:
 * role to group, the roles in display order, and group to roles. The public methods then answer
 * from these tables with no further reflection. Group membership uses flag bits, so one role can
 * belong to several groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaltaZa.Extensions;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    public static class ActuatorRoleMeta
    {
        private static readonly Dictionary<ActuatorRole, ComponentGroup> _roleToGroup;
        private static readonly Dictionary<ComponentGroup, ActuatorRole[]> _groupToRoles;
        private static readonly ActuatorRole[] _orderedRoles;

        public static IEnumerable<KeyValuePair<ActuatorRole, string>> GetOrderedRolesWithDescription()
        {

            // Each role is boxed as Enum so EnumToCollectionConverter.GetEnumDescription can read
            // its description. The pairs are produced lazily, once per enumeration.
            return GetOrderedRoles().Cast<Enum>().Select(i => new KeyValuePair<ActuatorRole, string>((ActuatorRole)i, EnumToCollectionConverter.GetEnumDescription(i)));      
        }
        // ------------------------------------------------------------
        // INIT
        // ------------------------------------------------------------
        static ActuatorRoleMeta()
        {
            Type roleType = typeof(ActuatorRole);

            // Build role → group map
            var roles = Enum.GetValues(roleType).Cast<ActuatorRole>().ToArray();

            // Enum.GetValues lists one entry per named member. Two names sharing one numeric value
            // would give a duplicate key, ToDictionary would throw, and the type would fail to
            // initialize.
            _roleToGroup = roles.ToDictionary(
                r => r,
                r =>
                {
                    var field = roleType.GetField(r.ToString());
                    // Uses the Groups of the first AggregationGroupAttribute, or
                    // ComponentGroup.None when there is none or no field is found.
                    return field?
                        .GetCustomAttributes(typeof(AggregationGroupAttribute), false)
                        .Cast<AggregationGroupAttribute>()
                        .FirstOrDefault()
                        ?.Groups ?? ComponentGroup.None;
                }
            );

            // Build stable ordered roles (by attribute, fallback to enum index)
            _orderedRoles = roles
                .OrderBy(r =>
                {
                    var field = roleType.GetField(r.ToString());
                    var attr = field?.GetCustomAttribute<DisplayOrderAttribute>();
                    // The sort key is the DisplayOrder value, or the enum value times 10. For
                    // example, value 3 with no attribute gets 30, so DisplayOrder(25) sorts before
                    // it. ThenBy breaks ties by enum value.
                    return attr?.Order ?? ((int)r * 10);
                })
                .ThenBy(r => (int)r)
                .ToArray();

            // Build group → roles
            _groupToRoles = Enum.GetValues(typeof(ComponentGroup))
                .Cast<ComponentGroup>()
                .ToDictionary(
                    g => g,
                    g => _orderedRoles
                            .Where(r => (_roleToGroup[r] & g) != 0)
                            .ToArray()
                );
        }

        // ------------------------------------------------------------
        // PUBLIC API
        // ------------------------------------------------------------

        public static ComponentGroup GetGroup(this ActuatorRole role)
        {
            // Values not defined in the enum, such as cast integers, fall back to None.
            return _roleToGroup.TryGetValue(role, out var g) ? g : ComponentGroup.None;
        }

        public static ActuatorRole[] RolesIn(ComponentGroup g)
        {
                // Keys exist only for named ComponentGroup values, so a combined flags value that
                // has no name gets an empty array. The returned array is shared between callers.
                return _groupToRoles.TryGetValue(g, out var roles) ? roles : Array.Empty<ActuatorRole>();        }

        public static ActuatorRole[] GetOrderedRoles()
        {
            // Returns the shared cached array, so any change a caller makes to it is seen
            // everywhere.
            return _orderedRoles;
        }
    }
}
