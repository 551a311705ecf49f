/*
 * Attribute placed on UnitKind members that supplies display labels, a numeric format string and
 * the family used to group convertible units.
 */
using System;

namespace SimHub.Plugins.Motion.Models;

[AttributeUsage(AttributeTargets.Field)]
public class UnitMetadataAttribute : Attribute
{
	public string ShortLabel { get; }
	public string LongLabel { get; }
	public string IdealFormat { get; }
	public UnitFamily UnitFamily { get; }

	public UnitMetadataAttribute(string shortLabel, string longLabel, string idealFormat, UnitFamily unitFamily)
	{
		ShortLabel = shortLabel;
		LongLabel = longLabel;
		IdealFormat = idealFormat;
		UnitFamily = unitFamily;
	}
}
