/*
 * Holds audio-effect settings: output range, preamp, low-pass frequency and optional downsampling,
 * plus a correction curve. Each setter returns early when the value is unchanged, then stores it
 * and raises a property-changed notification under its own name. The two obsolete members keep no
 * state of their own and read and write the shared CorrectionCurve instead.
 */
using System;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;
public class AudioEffectSettings : MotionEffectSettingsBase, ICorrectionCurve, IDownSamplingSettings
{
	public CorrectionCurve CorrectionCurve { get; } = new CorrectionCurve();

	[Obsolete]
	public GammaFilter Filter => CorrectionCurve.GammaFilter;

	/// <summary>
	/// Reads and writes CorrectionCurve.IsEnabled, and raises the notification under this obsolete
	/// name only when the value changes through this setter.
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

	private double _maxOutputRange = 4.0;
	private double _preamp = 1000.0;
	private double _lowPassfrequency = 50.0;
	/// <summary>
	/// Downsampling starts off, and its frequency defaults to 30.0. Both are exposed through the
	/// IDownSamplingSettings members below.
	/// </summary>
	private bool isDSEnabled = false;
	private double Downsamplingfrequency = 30.0;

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

	public double PreAmp
	{
		get => _preamp;
		set
		{
			if (_preamp == value)
				return;

			_preamp = value;
			NotifyPropertyChanged(nameof(PreAmp));
		}
	}

	public double LowPassFrequency
	{
		get => _lowPassfrequency;
		set
		{
			if (_lowPassfrequency == value)
				return;

			_lowPassfrequency = value;
			NotifyPropertyChanged(nameof(LowPassFrequency));
		}
	}

    public bool EnableDownSampling     //Downsampling ON/OFF
    {
        get => isDSEnabled;
        set
        {
            if (isDSEnabled == value)
                return;

            isDSEnabled = value;
            NotifyPropertyChanged(nameof(EnableDownSampling));
        }
    }

    public double DownSamplingFrequency   //Down Sampling Frequency
    {
        get => Downsamplingfrequency;
        set
        {
            if (Downsamplingfrequency == value)
                return;

            Downsamplingfrequency = value;
            NotifyPropertyChanged(nameof(DownSamplingFrequency));
        }
    }
}
