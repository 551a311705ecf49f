/*
 * Adds a washout settings object to the smoothing and soft-bound settings, plus two obsolete flat
 * properties that reach into it. Washout maps to WashoutSettings.SoftValue.BaseWashout, and
 * EnableWashout maps to WashoutSettings.EnableWashout.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SimpleRangeEffectSettingsSmoothingWashout : SimpleRangeEffectSettingsSmoothing, IWashoutEffectSettings, IMotionEffectSettings, ISoftLimitSettings
    {
        public WashoutSettings WashoutSettings { get; } = new WashoutSettings();

        [System.Obsolete]
        public double Washout
        {
            get
            {
                return WashoutSettings.SoftValue.BaseWashout;
            }
            set
            {
                // Reads the current BaseWashout through the getter; only a different value is
                // written and announced under the name Washout.
                if (Washout == value)
                {
                    return;
                }
                WashoutSettings.SoftValue.BaseWashout = value;
                NotifyPropertyChanged("Washout");
            }
        }

        [System.Obsolete]
        public bool EnableWashout
        {
            get
            {
                return WashoutSettings.EnableWashout;
            }
            set
            {
                // The same pattern applies here: the nested EnableWashout is the only store, and
                // this property holds no state of its own.
                if (EnableWashout == value)
                {
                    return;
                }
                WashoutSettings.EnableWashout = value;
                NotifyPropertyChanged("EnableWashout");
            }
        }
    }
}
