using Newtonsoft.Json;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Calibration
{
    /// <summary>
    /// A calibration recorded beforehand for a game (GameData.json). It is always ready; once the
    /// live auto-calibration is ready, the two are mixed by AutocalibrationDataRatio (0 = preset
    /// only, 1 = live only).
    /// </summary>
    public class PreloadedCalibrationData : CalibrationData, ICalibrationData
    {
        [JsonIgnore]
        public ICalibrationData AutoCalibrationData { get; set; }

        [JsonIgnore]
        public double AutocalibrationDataRatio { get; set; }

        public new bool IsPreset() => true;

        public new bool IsReady => true;

        public new double Completion => 100;

        public new ICalibrationData GetUnderlyingAutocalibration() => AutoCalibrationData ?? this;

        public new double GetPercentile(double percentile, bool includeZero = false)
        {
            return Mix(base.GetPercentile(percentile, includeZero), a => a.GetPercentile(percentile, includeZero));
        }

        public new double GetBound(double value, double basePercentile)
        {
            return Mix(base.GetBound(value, basePercentile), a => a.GetBound(value, basePercentile));
        }

        private double Mix(double preset, System.Func<ICalibrationData, double> live)
        {
            if (AutoCalibrationData == null || !AutoCalibrationData.IsReady) return preset;
            return preset * (1 - AutocalibrationDataRatio) + live(AutoCalibrationData) * AutocalibrationDataRatio;
        }
    }
}
