/*
 * Adds a correction curve to the simple range settings. It also exposes two obsolete shortcuts
 * into that curve: its gamma filter and its enabled switch.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.PostProcessing;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SimpleRangeEffectSettingsGamma : SimpleRangeEffectSettings, ICorrectionCurve
    {
        public CorrectionCurve CorrectionCurve { get; } = new CorrectionCurve();

        /// <summary>
        /// This property has no setter, so it cannot replace the curve's filter object, only return
        /// it.
        /// </summary>
        [System.Obsolete]
        public GammaFilter Filter
        {
            get
            {
                return CorrectionCurve.GammaFilter;
            }
        }

        [System.Obsolete]
        public bool PostProcessingEnabled
        {
            get
            {
                return CorrectionCurve.IsEnabled;
            }
            set
            {
                // Compares against CorrectionCurve.IsEnabled through the getter, so no
                // notification fires when the curve already has that state.
                if (PostProcessingEnabled == value)
                {
                    return;
                }
                CorrectionCurve.IsEnabled = value;
                NotifyPropertyChanged("PostProcessingEnabled");
            }
        }
    }
}
