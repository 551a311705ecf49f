/*
 * Down-sampling switch and frequency, both settable.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public interface IDownSamplingSettings
{
    bool EnableDownSampling { get; set; }
    double DownSamplingFrequency { get; set; }
}
