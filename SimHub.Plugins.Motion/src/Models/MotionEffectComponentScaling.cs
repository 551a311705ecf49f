using System;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Models;

public static class MotionEffectComponentScaling
{
	/// <summary>
	/// The output scaled from the input range (ScaleFrom) to the output range (ScaleTo). With soft
	/// bounds, the last SoftBoundRange percent below the limit bends smoothly toward it; with clamp,
	/// the result stays within the output range.
	/// </summary>
	public static double GetScaledOutputValue(this MotionEffectComponent component, MotionEffectComponentScale scale, bool clamp, ISoftLimitSettings softLimit)
	{
		if (scale.ScaleFrom == 0) return 0;
		var limit = Math.Abs(scale.ScaleTo);
		var value = component.OutputValue / Math.Abs(scale.ScaleFrom) * limit;
		if (softLimit != null && softLimit.SoftBounds && softLimit.SoftBoundRange > 0)
		{
			var knee = limit * (1 - Math.Min(100, softLimit.SoftBoundRange) / 100);
			var magnitude = Math.Abs(value);
			if (magnitude > knee && limit > knee)
			{
				magnitude = knee + (limit - knee) * Math.Tanh((magnitude - knee) / (limit - knee));
				value = Math.Sign(value) * magnitude;
			}
		}
		return clamp ? Math.Max(-limit, Math.Min(limit, value)) : value;
	}
}
