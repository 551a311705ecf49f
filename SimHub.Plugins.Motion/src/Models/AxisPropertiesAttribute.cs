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
	public bool IsSigned { get; }
	public bool IsEditableAxis { get; }
	public bool IsFade { get; }
	public bool IsVisible { get; }


	/// <summary>
	/// The form the MotionAxis fields use: a visible axis is a motion axis that an output may take;
	/// a faded axis is protected against crashes and transitions.
	/// </summary>
	public AxisPropertiesAttribute(UnitKind unit, bool isSigned, string name, string negativeName, string positiveName,
		bool isEditableAxis, bool isFade, bool isVisible)
	{
		Unit = unit;
		IsMotion = isVisible;
		Label = name;
		DirectionLabel1 = negativeName;
		DirectionLabel2 = positiveName;
		AllowAsControllerOutput = isVisible;
		IncludeInCrashProtection = isFade;
		IncludeInTransitionProtection = isFade;
		IsSigned = isSigned;
		IsEditableAxis = isEditableAxis;
		IsFade = isFade;
		IsVisible = isVisible;
	}
}
