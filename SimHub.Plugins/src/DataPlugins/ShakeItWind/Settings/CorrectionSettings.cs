/*
 * Holds the switch for a correction curve, whether it covers static and dynamic wind, and a
 * SplineFilter created with the settings.
 */
using PropertyChanged;
using SimHub.Plugins.GenericResponseFilters;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class CorrectionSettings
    {
        public bool UseCorrectionCurve { get; set; }
        /// <summary>
        /// Both targets default to true, while UseCorrectionCurve defaults to false.
        /// </summary>
        public bool ApplyToStaticWind { get; set; } = true;
        public bool ApplyToDynamicWind { get; set; } = true;
        public SplineFilter SplineFilter { get; } = new SplineFilter();
    }
}
