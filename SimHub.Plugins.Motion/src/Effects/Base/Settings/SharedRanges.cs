/*
 * Extension helpers for range settings. They format a range label, copy input values without
 * touching outputs, and build EffectBounds, taking the separate positive and negative ranges only
 * when those are enabled. They also push axis and unit changes to every range a settings object
 * holds, and scale output bounds by a front/rear bias.
 */
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using static SimHub.Plugins.Motion.Models.MotionAxisExtensions;
using static SimHub.Plugins.Motion.Models.UnitKindExtensions;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;

#nullable enable
public static class NegativePositiveRangeSettingsExtensions
{
	public static string GetRangeLabel(this IScalingRange range)
	{
		var unitLabel = range.Axis.GetShortUnitLabel();
		// Example: Input 2.5 and Output 4 give "2.5", the input unit label, " > ", "4.0" and then
		// the axis unit label.
		var range_label = string.Format("{0:0.0}{1} > {2:0.0}{3}", range.Input, range.InputUnit.GetShortLabel(), range.Output, unitLabel);
		return range_label;
	}

	public static void CopyInputRangeFrom(this ScalingRange target, ScalingRange source)
	{
		target.Input = source.Input;
	}

	public static void CopyInputRangeFrom(this SeparateScalingRange target, SeparateScalingRange source)
	{
		target.Positive.Input = source.Positive.Input;
		target.Negative.Input = source.Negative.Input;
		target.IsEnabled = source.IsEnabled;
	}

	public static void CopyInputRangeFrom(this ISimpleRangeSettings settings, ISimpleRangeSettings source)
	{
		// The separate ranges are copied only when both objects implement
		// INegativePositiveRangeSettings. The single range's input is copied in every case.
		if (settings is INegativePositiveRangeSettings negativePositiveRange && source  is INegativePositiveRangeSettings s)
		{
			negativePositiveRange.SeparateScalingRange.CopyInputRangeFrom(s.SeparateScalingRange);
		}
		
		settings.ScalingRange.CopyInputRangeFrom(source.ScalingRange);
	}


	public static EffectBounds GetBounds(this ISimpleRangeSettings rangeSettings,
		AxisCapabilities capabilities)
	{
		if (rangeSettings is INegativePositiveRangeSettings withNegativePositive
		    && withNegativePositive.SeparateScalingRange.IsEnabled)
			return withNegativePositive.SeparateScalingRange.GetBounds(capabilities);

		return rangeSettings.ScalingRange.GetBounds(capabilities);
	}

	/// <summary>
	/// A single range gives the same input and output in both directions.
	/// </summary>
	public static EffectBounds GetBounds(this IScalingRange range, AxisCapabilities capabilities)
		=> new()
		{
			MaxInputRangePositive = range.Input,
			MaxInputRangeNegative = range.Input,
			MaxOutputRangePositive = range.Output,
			MaxOutputRangeNegative = range.Output
		};


	public static EffectBounds GetBounds(this SeparateScalingRange separateRange, AxisCapabilities capabilities)
		=> new()
		{
			MaxInputRangePositive = separateRange.Positive.Input,
			MaxInputRangeNegative = separateRange.Negative.Input,
			MaxOutputRangePositive = separateRange.Positive.Output,
			MaxOutputRangeNegative = separateRange.Negative.Output,
		};

	public static void SetMotionUnits(this ISimpleRangeSettings settings,
		MotionAxis axis, UnitKind inputUnit)
	{
		if (settings is null)
			return;

		settings.ScalingRange?.SetMotionUnits(axis, inputUnit);
		if (settings is INegativePositiveRangeSettings negativePositive)
			negativePositive.SeparateScalingRange?.SetMotionUnits(axis, inputUnit);
	}
	/// <summary>
	/// Units are applied only to ScalingRange and SharedOutputScalingRange. Any other IScalingRange
	/// implementation is left unchanged.
	/// </summary>
	public static void SetMotionUnits(this IScalingRange range, MotionAxis axis, UnitKind inputUnit)
	{
		if (range is null)
			return;
		if (range is ScalingRange r)
			r.SetMotionUnits(axis, inputUnit);
		
		if (range is SharedOutputScalingRange s)
			s.SetMotionUnits(axis, inputUnit);
	}

	public static void SetMotionUnits(this SeparateScalingRange separate,
		MotionAxis axis, UnitKind unit)
	{
		if (separate is null)
			return;
		
		// C# prefers an instance method over an extension method, so this call goes to
		// SeparateScalingRange.SetMotionUnits. This overload only adds the null check.
		separate.SetMotionUnits(axis, unit);
	}
}

public static class EffectBoundsExtensions
{
	/// <summary>
	/// Works like the front/rear split in the settings, but uses MaxOutputRangePositive as the base
	/// and writes the result to both output limits. The input limits come from the clone unchanged.
	/// Example: base 4.0, bias 25, rear gives 4.0 × 25/50 = 2.0.
	/// </summary>
	public static EffectBounds WithOutputBias(this EffectBounds original, double bias, bool isFront)
	{
		var bounds = original.Clone();

		if (isFront)
		{
			if (bias <= 50.0)
				bounds.MaxOutputRangePositive = bounds.MaxOutputRangeNegative = original.MaxOutputRangePositive;
			else
				bounds.MaxOutputRangePositive = bounds.MaxOutputRangeNegative = original.MaxOutputRangePositive * ((100.0 - bias) / 50.0);
		}
		else
		{
			if (bias >= 50.0)
				bounds.MaxOutputRangePositive = bounds.MaxOutputRangeNegative = original.MaxOutputRangePositive;
			else
				bounds.MaxOutputRangePositive = bounds.MaxOutputRangeNegative = original.MaxOutputRangePositive * (bias / 50.0);
		}
		return bounds;
	}
}
