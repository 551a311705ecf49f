/*
 * Describes how one effect drives one axis of a motion target: a source value, an output value,
 * whether output is clamped, and optional scale ranges kept separately for the positive and
 * negative direction. The constructors differ only in how those four scale values are filled:
 * given one by one, taken from EffectBounds and optionally mirrored, shared by both directions,
 * copied from another component, or left null. GetActiveScale then returns the from/to pair
 * matching the sign of OutputValue, or null unless all four values are set.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Models;

/// <summary>
/// Represents a single axis component of a motion effect, with optional direction-dependent scaling.
/// </summary>
public class MotionEffectComponent
{
	public MotionTarget MotionTarget { get; private set; }

	/// <summary>
	/// Chains to the base constructor, then sets each direction's range explicitly; passing any
	/// null leaves HasScale false.
	/// </summary>
	public MotionEffectComponent(MotionTarget motionTarget, MotionAxis axis, double sourceValue, double outputValue,
		double? scaleFromNegative, double? scaleToNegative, double? scaleFromPositive, double? scaleToPositive,
		bool clampOutput = true)
		: this(motionTarget, axis, sourceValue, outputValue, clampOutput)
	{
		ScaleFromPositive = scaleFromPositive;
		ScaleToPositive = scaleToPositive;
		ScaleFromNegative = scaleFromNegative;
		ScaleToNegative = scaleToNegative;
	}

	public MotionEffectComponent(MotionTarget motionTarget, MotionAxis axis, double sourceValue, double outputValue,
		EffectBounds bounds, bool clampOutput = true, bool reverseDirection = false)
		: this(motionTarget, axis, sourceValue, outputValue, clampOutput)
	{
		ScaleFromPositive = bounds.MaxInputRangePositive;
		ScaleToPositive = bounds.MaxOutputRangePositive;
		ScaleFromNegative = bounds.MaxInputRangeNegative;
		ScaleToNegative = bounds.MaxOutputRangeNegative;
		

		// Reversing negates source and output and swaps the positive and negative ranges. Example:
		// an output of 5 becomes −5, so GetActiveScale takes the negative branch and returns
		// (MaxInputRangePositive, MaxOutputRangePositive).
		if (reverseDirection)
		{
			IsReversed = true;
			SourceValue = -sourceValue;
			OutputValue = -outputValue;
			ScaleFromPositive = bounds.MaxInputRangeNegative;
			ScaleToPositive = bounds.MaxOutputRangeNegative;
			ScaleFromNegative = bounds.MaxInputRangePositive;
			ScaleToNegative = bounds.MaxOutputRangePositive;
		}
	}

	/// <summary>
	/// Symmetric form: both directions use the same from/to pair.
	/// </summary>
	public MotionEffectComponent(MotionTarget motionTarget, MotionAxis axis, double sourceValue, double outputValue,
		double? scaleFrom, double? scaleTo, bool clampOutput = true)
		: this(motionTarget, axis, sourceValue, outputValue, clampOutput)
	{
		ScaleFromPositive = scaleFrom;
		ScaleToPositive = scaleTo;
		ScaleFromNegative = scaleFrom;
		ScaleToNegative = scaleTo;
	}

	/// <summary>
	/// Copies every value except the output, which is replaced; IsReversed and OutputValueWithGain
	/// are not copied and keep their defaults.
	/// </summary>
	public MotionEffectComponent(MotionEffectComponent source, double newOutValue)
	{
		OutputValue = newOutValue;
		SourceValue = source.SourceValue;

		ScaleToPositive = source.ScaleToPositive;
		ScaleToNegative = source.ScaleToNegative;
		ScaleFromPositive = source.ScaleFromPositive;
		ScaleFromNegative = source.ScaleFromNegative;
		MotionAxis = source.MotionAxis;
		ClampOutput = source.ClampOutput;
		MotionTarget = source.MotionTarget;
	}

	/// <summary>
	/// Base constructor the others chain to; all scale values stay null here, so a component built
	/// only through it has no scale.
	/// </summary>
	public MotionEffectComponent(MotionTarget motionTarget, MotionAxis axis, double sourceValue, double outputValue,
		bool clampOutput = true)
	{
		MotionTarget = motionTarget;
		MotionAxis = axis;
		SourceValue = sourceValue;
		OutputValue = outputValue;
		ClampOutput = clampOutput;
	}

	/// <summary>
	/// Checks if scaling is enabled for this component.
	/// </summary>
	public bool HasScale => ScaleFromPositive.HasValue && ScaleToPositive.HasValue && ScaleFromNegative.HasValue && ScaleToNegative.HasValue;

	/// <summary>
	/// Gets the actual scale values used based on the current OutputValue.
	/// </summary>
	/// <returns>Dynamic scale values based on output direction</returns>
	public MotionEffectComponentScale? GetActiveScale()
	{
		if (!HasScale) return null;

		// Use different scales based on output direction
		if (OutputValue >= 0)
		{
			// Zero counts as positive. Example: with positive range 1→10 and negative range 2→20,
			// output 0 yields (1, 10) and output −3 yields (2, 20).
			return new MotionEffectComponentScale(ScaleFromPositive!.Value, ScaleToPositive!.Value);
		}
		return new MotionEffectComponentScale(ScaleFromNegative!.Value, ScaleToNegative!.Value);
	}

	public MotionAxis MotionAxis { get; }
	public double OutputValue { get; set; }
	public bool ClampOutput { get; }

	// Scaling properties
	public double? ScaleFromNegative { get; }
	public double? ScaleFromPositive { get; }
	public double? ScaleToNegative { get; }
	public double? ScaleToPositive { get; }
	
	/// <summary>
	/// Set to true by the bounds constructor when reverseDirection is passed, and settable
	/// afterwards.
	/// </summary>
	public bool IsReversed { get; set; }

	public double SourceValue { get; set; }

	public double OutputValueWithGain { get; set; }
}
/// <summary>
/// Represents a scaling configuration for motion effect scaling.
/// </summary>
public class MotionEffectComponentScale
{
	public MotionEffectComponentScale(double scaleFrom, double scaleTo)
	{
		ScaleFrom = scaleFrom;
		ScaleTo = scaleTo;
	}

	public double ScaleFrom { get; }
	public double ScaleTo { get; }
}
