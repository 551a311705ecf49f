/*
 * Defines the attributes placed on ActuatorRole enum members to carry per-role metadata. They
 * cover default park position, assignment priority, direction sensitivity, assignability,
 * positive-direction verb, short name and aggregation group. Other code reads them by reflection;
 * GetShortName here reads the short name with a fallback.
 */
using System;
using System.Reflection;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    /// <summary>
    /// Has no AttributeUsage, so the default rules apply. ParkPositionFromRole reads it from a
    /// role's enum member.
    /// </summary>
    public class DefaultParkPosition : Attribute
    {
        public DefaultParkPosition(
            double position
        )
        {
            Position = position;
        }

        public double Position { get; }
    }

    public class AssignmentPriority : Attribute
    {
        public AssignmentPriority(double priority)
        {
            Priority = priority;
        }

        public double Priority { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class DirectionSensitiveRoleAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class CanBeAssigned : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class DirectionVerbAttribute : Attribute
    {
        public DirectionVerbAttribute(ActuatorPositiveVerb verb)
        {
            Verb = verb;
        }

        public ActuatorPositiveVerb Verb { get; }
    }

    public static class EnumShortNameExtensions
    {
        public static string GetShortName(this ActuatorRole enumValue)
        {
            // A value with no named member, such as a cast integer, makes ToString return a number
            // and GetMember return nothing, so that text is used.
            var memberInfo = typeof(ActuatorRole).GetMember(enumValue.ToString());
            if (memberInfo.Length == 0)
                return enumValue.ToString();

            var attribute = memberInfo[0].GetCustomAttribute<RoleShortName>();
            return attribute?.ShortName ?? enumValue.ToString();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RoleShortName : Attribute
    {
        public RoleShortName(string shortName)
        {
            ShortName = shortName;
        }

        public string ShortName { get; }
    }
    
    /// <summary>
    /// The Groups value may combine several flags. ActuatorRoleMeta matches them with a bitwise
    /// AND.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class AggregationGroupAttribute : Attribute
    {
        public ComponentGroup Groups { get; }

        public AggregationGroupAttribute(ComponentGroup groups)
        {
            Groups = groups;
        }
    }
}
