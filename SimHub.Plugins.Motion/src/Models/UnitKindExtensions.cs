/*
 * Reads unit and axis metadata from attributes on the UnitKind and MotionAxis enum members once,
 * at type initialisation, and serves labels, formats, units and flags from those caches. Members
 * without an attribute fall back to empty labels, a "0.00" format, Degrees, the member name, or
 * false. UnitConversion relies on GetMetadata to group units into families, and axis conversions
 * go through the axis's UnitKind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SimHub.Plugins.Motion.Models;

public static class UnitKindExtensions
{
	private static readonly Dictionary<UnitKind, UnitMetadataAttribute?> _metadataCache;

	static UnitKindExtensions()
	{
		// One reflection pass per enum member at type load; later calls are dictionary lookups.
		_metadataCache = Enum.GetValues(typeof(UnitKind))
			.Cast<UnitKind>()
			.ToDictionary(
				unit => unit,
				unit => unit.GetAttribute<UnitMetadataAttribute>()
			);
	}

	public static UnitMetadataAttribute? GetMetadata(this UnitKind unit)
	{
		return _metadataCache.TryGetValue(unit, out var attr) ? attr : null;
	}

	public static string GetShortLabel(this UnitKind unit)
	{
		return _metadataCache.TryGetValue(unit, out var attr) ? attr?.ShortLabel ?? "" : "";
	}

	public static string GetLongLabel(this UnitKind unit)
	{
		return _metadataCache.TryGetValue(unit, out var attr) ? attr?.LongLabel ?? "" : "";
	}

	public static string GetIdealFormat(this UnitKind unit)
	{
		return _metadataCache.TryGetValue(unit, out var attr) ? attr?.IdealFormat ?? "0.00" : "0.00";
	}

	private static T? GetAttribute<T>(this Enum value) where T : Attribute
	{
		// The member is found by its enum name, so a value that is not a single named member
		// yields no member and thus a null attribute.
		var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();

		return member?.GetCustomAttributes(typeof(T), false).Cast<T>().FirstOrDefault();
	}

	/// <summary>
	/// Returns the set of units in the unit family of the given axis.
	/// For example, MotionAxis.YawDegrees will return Degrees, CentiDegrees and Radians
	/// while MotionAxis.HeaveMm will return Millimeters and Meters
	/// </summary>
	public static IReadOnlyList<UnitKind> GetAvailableUnits(this MotionAxis axis)
	{
		// Throws if the axis's unit has no metadata attribute, because the null-forgiving operator
		// only silences the compiler warning.
		var family = axis.GetUnitKind().GetMetadata()!.UnitFamily;
		return UnitConversion.GetUnitsForFamily(family);
	}

	/// <summary>
	/// Converts a value from the axis's current unit to the target unit.
	/// </summary>
	public static double ConvertTo(this MotionAxis axis, double value, UnitKind target)
	{
		return UnitConversion.Convert(axis, value, target);
	}
}

public static class MotionAxisExtensions
{
	private static readonly Dictionary<MotionAxis, AxisPropertiesAttribute?> _propertiesCache;
	private static readonly IReadOnlyList<MotionAxis> _motionAxesCache;
	private static readonly IReadOnlyList<MotionAxis> _allAxesCache;

	static MotionAxisExtensions()
	{
		_propertiesCache = Enum.GetValues(typeof(MotionAxis))
			.Cast<MotionAxis>()
			.ToDictionary(
				axis => axis,
				axis => axis.GetAttribute<AxisPropertiesAttribute>()
			);

		// Motion axes are those whose attribute sets IsMotion, which the attribute constructor
		// ties to isVisible; axes without the attribute are left out.
		_motionAxesCache = _propertiesCache
			.Where(kv => kv.Value?.IsMotion == true)
			.Select(kv => kv.Key)
			.ToArray();

		_allAxesCache = _propertiesCache
			.Select(kv => kv.Key)
			.ToArray();
	}

	/// <summary>
	/// Returns which crash limit group this axis belongs to.
	/// </summary>
	public static int GetCrashBudgetGroup(this MotionAxis axis)
	{
		// Groups: 1 is pitch and roll, 2 is yaw and ExtraTLDegrees, 3 is the linear millimetre
		// axes, 4 is the front and rear ExtraTL millimetre axes, and any other axis returns 0.
		return axis switch
		{
			MotionAxis.PitchDegrees => 1,
			MotionAxis.RollDegrees => 1,

			MotionAxis.YawDegrees => 2,
			MotionAxis.ExtraTLDegrees => 2,

			MotionAxis.SwayMm => 3,
			MotionAxis.SurgeMm => 3,
			MotionAxis.HeaveMm => 3,
			MotionAxis.ExtraSurgeMm => 3,
			MotionAxis.ExtraSurgeSecondaryMm => 3,
			MotionAxis.ExtraSwayMm => 3,
			MotionAxis.ExtraHeaveMm => 3,

			MotionAxis.ExtraTLFrontMm => 4,
			MotionAxis.ExtraTLRearMm => 4,

			_ => 0,
		};
	}

	/// <summary>
	/// Returns all motion axes.
	/// </summary>
	public static IReadOnlyList<MotionAxis> GetMotionAxes() => _motionAxesCache;

	/// <summary>
	/// Returns all axes including non-motion axes.
	/// </summary>
	public static IReadOnlyList<MotionAxis> GetAllAxes() => _allAxesCache;

	private static AxisPropertiesAttribute? GetAxisProperties(this MotionAxis axis)
	{
		return _propertiesCache.TryGetValue(axis, out var props) ? props : null;
	}

	public static UnitKind GetUnitKind(this MotionAxis axis)
	{
		// Axes without the attribute report Degrees.
		return axis.GetAxisProperties()?.Unit ?? UnitKind.Degrees;
	}

	public static bool AllowedAsControllerOutput(this MotionAxis axis)
	{
		return axis.GetAxisProperties()?.AllowAsControllerOutput ?? false;
	}

	public static string GetShortUnitLabel(this MotionAxis axis)
	{
		return axis.GetUnitKind().GetShortLabel();
	}

	public static string GetLongUnitLabel(this MotionAxis axis)
	{
		return axis.GetUnitKind().GetLongLabel();
	}

	public static string GetLabel(this MotionAxis axis)
	{
		// Falls back to the enum member name when the axis has no attribute.
		return axis.GetAxisProperties()?.Label ?? axis.ToString();
	}

	public static string? GetDirectionLabel1(this MotionAxis axis)
	{
		return axis.GetAxisProperties()?.DirectionLabel1;
	}

	public static string? GetDirectionLabel2(this MotionAxis axis)
	{
		return axis.GetAxisProperties()?.DirectionLabel2;
	}

	/// <summary>
	/// Reads the attribute directly, so an axis without one returns false even though GetUnitKind
	/// reports Degrees for it.
	/// </summary>
	public static bool IsAngularAxis(this MotionAxis axis)
	{
		var props = axis.GetAxisProperties();
		return props?.Unit == UnitKind.Degrees;
	}

	public static bool IncludeInCrashProtection(this MotionAxis axis)
	{
		return axis.GetAxisProperties()?.IncludeInCrashProtection ?? false;
	}

	public static bool IncludeInTransitionProtection(this MotionAxis axis)
	{
		return axis.GetAxisProperties()?.IncludeInTransitionProtection ?? false;
	}

	private static T? GetAttribute<T>(this Enum value) where T : Attribute
	{
		var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();

		return member?.GetCustomAttributes(typeof(T), false).Cast<T>().FirstOrDefault();
	}
}
