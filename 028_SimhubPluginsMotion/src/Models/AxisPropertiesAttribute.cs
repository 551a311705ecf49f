using System;

namespace SimHub.Plugins.Motion.Models;

/// <summary>
/// Placed on MotionAxis enum fields; MotionAxisExtensions reads it once through reflection.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class AxisPropertiesAttribute : Attribute
{
	public UnitKind Unit { get; }
	public bool IsMotion { get; }
	public string Label { get; }
	public string DirectionLabel1 { get; }
	public string DirectionLabel2 { get; }
	public bool AllowAsControllerOutput { get; }
	public bool IncludeInCrashProtection { get; }
	/// <summary>
	/// Axes without this attribute behave as excluded from crash and transition protection and are
	/// not allowed as controller output.
	/// </summary>
	public bool IncludeInTransitionProtection { get; }

	public AxisPropertiesAttribute(
		UnitKind unit,
		bool isMotion,
		string label,
		string directionLabel1,
		string directionLabel2,
		bool allowAsControllerOutput,
		bool includeInCrashProtection,
		bool includeInTransitionProtection)
	{
		Unit = unit;
		IsMotion = isMotion;
		Label = label;
		DirectionLabel1 = directionLabel1;
		DirectionLabel2 = directionLabel2;
		AllowAsControllerOutput = allowAsControllerOutput;
		IncludeInCrashProtection = includeInCrashProtection;
		IncludeInTransitionProtection = includeInTransitionProtection;
	}
}
