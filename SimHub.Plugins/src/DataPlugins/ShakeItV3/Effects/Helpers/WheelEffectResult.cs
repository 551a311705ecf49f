/*
 * Holds one wheel effect's output value, calibrating flag, threshold and auto-calibration
 * completion.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects.Helpers;

public class WheelEffectResult
{
	public double Value { get; set; }

	public bool IsCalibrating { get; set; }

	public double ThresholdValue { get; set; }

	public double AutocalibrationCompletion { get; internal set; }
}
