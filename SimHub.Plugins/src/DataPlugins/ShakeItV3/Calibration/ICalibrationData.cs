namespace SimHub.Plugins.DataPlugins.ShakeItV3.Calibration
{
    /// <summary>
    /// A learned (or preset) distribution of a telemetry magnitude, read by the effects to scale
    /// their input between calibrated bounds.
    /// </summary>
    public interface ICalibrationData
    {
        bool IsReady { get; }

        double Completion { get; }

        bool IsPreset();

        ICalibrationData GetUnderlyingAutocalibration();

        /// <summary>Value below which the given percent of the recorded magnitudes lie.</summary>
        double GetPercentile(double percentile, bool includeZero = false);

        /// <summary>Bound at the given percent (0..100) of the base percentile's value.</summary>
        double GetBound(double value, double basePercentile);

        double? GetAverage();
    }
}
