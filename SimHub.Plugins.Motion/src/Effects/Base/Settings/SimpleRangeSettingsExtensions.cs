namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public static class SimpleRangeSettingsExtensions
{
	/// <summary>
	/// The label of the range in use: the separate negative and positive ranges when enabled,
	/// otherwise the single range.
	/// </summary>
	public static string GetRangeLabel(this ISimpleRangeSettings settings)
	{
		if (settings is INegativePositiveRangeSettings separate && separate.SeparateScalingRange.IsEnabled)
			return separate.SeparateScalingRange.Negative.GetRangeLabel() + " / " + separate.SeparateScalingRange.Positive.GetRangeLabel();
		return settings.ScalingRange.GetRangeLabel();
	}
}
