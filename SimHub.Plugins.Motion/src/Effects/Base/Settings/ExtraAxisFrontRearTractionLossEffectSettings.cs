/*
 * Splits one shared output range between the front and rear axes by Bias, from 0 to 100. At or
 * below 50 the front keeps the full range and the rear is scaled by Bias/50. Above 50 the rear
 * keeps it and the front is scaled by (100-Bias)/50.
 */
using System;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public class ExtraAxisFrontRearTractionLossEffectSettings : ExtraAxisTractionLossEffectSettings
{
	public ExtraAxisFrontRearTractionLossEffectSettings()
	{
		// Without this subscription the derived front and rear ranges would not notify when the
		// shared output value changes.
		OutputRange.PropertyChanged += SharedOutput_PropertyChanged;
	}

	private double _bias = -1.0;

	public double Bias
	{
		get => _bias;
		set
		{
			if (_bias == value)
				return;

			_bias = value;
			NotifyPropertyChanged(nameof(FinalFrontMaxOutputRange));
			NotifyPropertyChanged(nameof(FinalRearMaxOutputRange));
			NotifyPropertyChanged(nameof(Bias));
		}
	}

	public double GetFrontMaxOutputRange()
	{
		if (Bias <= 50.0)
			return OutputRange.Value;

		// Example: output 4.0 and Bias 75 give 4.0 × 25/50 = 2.0 for the front, while the rear
		// stays 4.0.
		return OutputRange.Value * ((100.0 - Bias) / 50.0);
	}

	public double GetRearMaxOutputRange()
	{
		if (Bias >= 50.0)
			return OutputRange.Value;

		return OutputRange.Value * (Bias / 50.0);
	}

	[JsonIgnore]
	public double FinalFrontMaxOutputRange
		=> GetFrontMaxOutputRange();

	[JsonIgnore]
	public double FinalRearMaxOutputRange
		=> GetRearMaxOutputRange();
	// Legacy compatibility
	[Obsolete("Use Bias instead of FrontMaxOutputRange")]
	[JsonProperty("FrontMaxOutputRange")]
	private double _legacyFrontMaxOutputRange;

	private void SharedOutput_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		RaisePropertyChanged(this, nameof(FinalFrontMaxOutputRange));
		RaisePropertyChanged(this, nameof(FinalRearMaxOutputRange));
	}

	/// <summary>
	/// Resets Bias to its default -1.0 before values are read in.
	/// </summary>
	protected override void Deserializing() => Bias = -1.0;

	/// <summary>
	/// Writes the current front range to the JSON field "FrontMaxOutputRange" before saving.
	/// </summary>
	protected override void Serializing() => _legacyFrontMaxOutputRange = GetFrontMaxOutputRange();

}
