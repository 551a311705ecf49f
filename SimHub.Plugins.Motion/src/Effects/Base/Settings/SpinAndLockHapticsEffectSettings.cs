/*
 * Holds settings for the spin and lock haptics effect: output range, sensitivity, side focus,
 * signal grain and an optional speed boost, along with a correction curve. Each setter returns
 * early when the value is unchanged, otherwise stores it and raises a notification under its own
 * name. The obsolete members read and write the correction curve instead of keeping their own
 * state.
 */
using System;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.PostProcessing;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public class SpinAndLockHapticsEffectSettings :
	MotionEffectSettingsBase, ICorrectionCurve, ISpeedBoostSettings
{
	public CorrectionCurve CorrectionCurve { get; } = new CorrectionCurve();

	/// <summary>
	/// The property initializer runs before this body, so CorrectionCurve already exists. Its gamma
	/// filter gets this effect's own starting values of 1.1 and 5.
	/// </summary>
	public SpinAndLockHapticsEffectSettings()
	{
		CorrectionCurve.GammaFilter.GammaValue = 1.1;
		CorrectionCurve.GammaFilter.Threshold = 5;
	}

	[Obsolete]
	public GammaFilter Filter => CorrectionCurve.GammaFilter;

	/// <summary>
	/// Forwards to CorrectionCurve.IsEnabled. The notification under this name is raised only when
	/// the change comes through this setter.
	/// </summary>
	[Obsolete]
	public bool PostProcessingEnabled
	{
		get => CorrectionCurve.IsEnabled;
		set
		{
			if (PostProcessingEnabled == value)
				return;
			CorrectionCurve.IsEnabled = value;
			NotifyPropertyChanged(nameof(PostProcessingEnabled));
		}
	}

	private double _maxOutputRange = 2.0;

	public double MaxOutputRange
	{
		get => _maxOutputRange;
		set
		{
			if (_maxOutputRange == value)
				return;
			_maxOutputRange = value;
			NotifyPropertyChanged(nameof(MaxOutputRange));
		}
	}

	private double _sensitivity = 75.0;

	public double Sensitivity
	{
		get => _sensitivity;
		set
		{
			if (_sensitivity == value)
				return;
			_sensitivity = value;
			NotifyPropertyChanged(nameof(Sensitivity));
		}
	}

	private double _sideFocus = 50.0;

	public double SideFocus
	{
		get => _sideFocus;
		set
		{
			if (_sideFocus == value)
				return;
			_sideFocus = value;
			NotifyPropertyChanged(nameof(SideFocus));
		}
	}

	private double _signalGrain = 20.0;


	public double SignalGrain
	{
		get => _signalGrain;
		set
		{
			if (_signalGrain == value)
				return;
			_signalGrain = value;
			NotifyPropertyChanged(nameof(SignalGrain));
		}
	}

	private double _boostValue = 50;

	public double BoostValue
	{
		get => _boostValue;
		set
		{
			if (_boostValue == value)
				return;
			_boostValue = value;
			NotifyPropertyChanged(nameof(BoostValue));
		}
	}

	private double _boostSpeed = 70.0;

	public double BoostSpeed
	{
		get => _boostSpeed;
		set
		{
			if (_boostSpeed == value)
				return;
			_boostSpeed = value;
			NotifyPropertyChanged(nameof(BoostSpeed));
		}
	}

	/// <summary>
	/// The speed boost starts off. BoostValue and BoostSpeed keep their values whether the boost is
	/// on or not.
	/// </summary>
	private bool _boostEnabled = false;

	public bool EnableSpeedBoost
	{
		get => _boostEnabled;
		set
		{
			if (_boostEnabled == value)
				return;
			_boostEnabled = value;
			NotifyPropertyChanged(nameof(EnableSpeedBoost));
		}
	}
}
