/*
 * Holds one entry of an actuator role list: a display name, a role, a motion target, and flags for
 * separators and availability. The PropertyChanged weaver attribute gives it change notification.
 * Each setter returns early when the value is unchanged. The derived flags combine IsSeparator and
 * IsAvailable. Equality and hashing use only Role and DisplayName.
 */
using System;
using System.ComponentModel;

using Newtonsoft.Json;

using PropertyChanged;

using SimHub.Plugins.Motion.Models;


namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

[AddINotifyPropertyChangedInterface]
public class AxisRoleItem
{
    public AxisRoleItem(string displayName, ActuatorRole role, bool isSeparator, MotionTarget motionTarget, bool isAvailable)
    {
        DisplayName = displayName;
        Role = role;
        IsSeparator = isSeparator;
        MotionTarget = motionTarget;
        IsAvailable = isAvailable;
    }

    public string DisplayName
    {
        get;
        set
        {
            // Ordinal comparison, so names that differ only in letter case count as a change.
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
        }
    }

    public ActuatorRole Role
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
        }
    }

    public bool IsSeparator
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
        }
    }

    public MotionTarget MotionTarget { get; }

    [JsonIgnore]
    public (MotionTarget Target, ActuatorRole Role) Assignement => (MotionTarget, Role);

    /// <summary>
    /// Separators are never selectable, and every flag below that depends on IsSelectable is false
    /// for them.
    /// </summary>
    public bool IsSelectable => !IsSeparator;

    public bool IsAvailable
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
        }
    }

    /// <summary>
    /// For example, a non-separator with IsAvailable false is unconfigured; a separator is neither
    /// unconfigured nor configured.
    /// </summary>
    public bool IsUnconfigured => IsSelectable && !IsAvailable;

    public bool IsConfigured => IsSelectable && IsAvailable;

    public bool IsNone => Role == ActuatorRole.None;

    public override bool Equals(object? obj)
    {
        // MotionTarget and availability are ignored, so items with the same role and name but
        // different targets compare equal.
        return obj is AxisRoleItem other && Role == other.Role && DisplayName == other.DisplayName;
    }

    public override int GetHashCode()
    {
        // Starts from 17 * 23 = 391, adds the role hash, multiplies by 23 and adds the name hash,
        // with a null name adding 0.
        return unchecked((17 * 23) + Role.GetHashCode()) * 23 + (DisplayName?.GetHashCode() ?? 0);
    }

    public override string ToString()
    {
        return DisplayName;
    }
}
