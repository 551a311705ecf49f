/*
 * Converts values between units through a table of functions built once at type load, and lists
 * the units in each unit family. Families come from each unit's metadata attribute, and AddLinear
 * registers conversions in both directions. Convert looks up the exact pair, and the axis overload
 * first resolves the axis's own unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Models;

public static class UnitConversion
{
	private static readonly Dictionary<UnitFamily, UnitKind[]> _unitsByFamily;
	private static readonly Dictionary<(UnitKind From, UnitKind To), Func<double, double>> _converters;

	/// <summary>
	/// Every UnitKind must carry a UnitMetadataAttribute, because the grouping reads UnitFamily
	/// from the metadata without a null check.
	/// </summary>
	static UnitConversion()
	{
		// build family → unit list
		_unitsByFamily = Enum.GetValues(typeof(UnitKind))
			.Cast<UnitKind>()
			.GroupBy(u => u.GetMetadata().UnitFamily)
			.ToDictionary(g => g.Key, g => g.ToArray());

		// build conversion table
		_converters = new Dictionary<(UnitKind, UnitKind), Func<double, double>>();

		// degrees family
		AddLinear(UnitKind.Degrees, UnitKind.Radians, deg => deg * Math.PI / 180.0);
		AddLinear(UnitKind.Degrees, UnitKind.CentiDegrees, deg => deg * 100.0);

		// meters family
		AddLinear(UnitKind.Millimeters, UnitKind.Meters, mm => mm / 1000.0);

		// velocity family
		AddLinear(UnitKind.MetersPerSecond, UnitKind.CentimetersPerSecond, v => v * 100.0);

		// angular velocity family
		AddLinear(UnitKind.DegreesPerSecond, UnitKind.RadiansPerSecond, v => v * Math.PI / 180.0);

		// percent family
		AddLinear(UnitKind.Percent, UnitKind.PercentZeroToOne, v => v / 100.0);

		// identity conversion for percent
		AddIdentity(UnitKind.Percent);
	}

	private static void AddIdentity(UnitKind unit)
	{
		_converters[(unit, unit)] = v => v;
	}

	/// <summary>
	/// Works only for pure scaling with no offset, since the reverse factor is found by converting
	/// 1.0. Example: Millimeters→Meters gives factor 0.001, so 0.25 m converts back to 0.25 / 0.001
	/// = 250 mm.
	/// </summary>
	private static void AddLinear(UnitKind from, UnitKind to, Func<double, double> forward)
	{
		// Registers both directions; the reverse divides by the forward factor.
		_converters[(from, to)] = forward;
		var factor = forward(1.0);
		_converters[(to, from)] = v => v / factor;
	}

	public static IReadOnlyList<UnitKind> GetUnitsForFamily(UnitFamily family)
	{
		return _unitsByFamily.TryGetValue(family, out var units)
			? units
			: Array.Empty<UnitKind>();
	}

	/// <summary>
	/// Only directly registered pairs convert, and pairs are not chained, so Radians to
	/// CentiDegrees throws NotSupportedException.
	/// </summary>
	public static double Convert(double value, UnitKind from, UnitKind to)
	{
		if (from == to)
			return value;

		if (_converters.TryGetValue((from, to), out var func))
			return func(value);

		throw new NotSupportedException($"No conversion from {from} to {to}");
	}

	public static double Convert(MotionAxis axis, double value, UnitKind target)
	{
		var current = axis.GetUnitKind();
		return Convert(value, current, target);
	}
}
