/*
 * Extends the yaw settings with continuous yaw options and controls which parts of the settings
 * are reported as shown. Two persisted switches, UseContinuousYaw and
 * ContinuousYawIgnorePrimaryGain, sit beside two JsonIgnore runtime flags, IsContinuousYawEnabled
 * and HasContinuousYaw. When both UseContinuousYaw and IsContinuousYawEnabled are true, the
 * soft-limit, washout and correction-curve sections report hidden. While UseContinuousYaw is true,
 * the filter list keeps only acceleration filters. The setters of those two flags announce the
 * derived properties so that bindings refresh.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class Yaw6DofsEffectSettings : YawEffectSettings
    {
        private bool useContinuousYaw = false;

        /// <summary>
        /// Defaults to true, unlike the other flags in this type.
        /// </summary>
        private bool ignorePrimaryGain = true;

        private bool isContinuousYawEnabled = false;

        private bool hasContinuousYaw = false;

        public bool UseContinuousYaw
        {
            get
            {
                return useContinuousYaw;
            }
            set
            {
                if (useContinuousYaw == value)
                {
                    return;
                }
                useContinuousYaw = value;
                // The derived properties are announced before UseContinuousYaw itself.
                // AvailableFilters is included because its result depends only on this flag.
                NotifyPropertyChanged(nameof(ShowSoftLimitSettings));
                NotifyPropertyChanged(nameof(ShowWashout));
                NotifyPropertyChanged(nameof(ShowCorrectionCurve));
                NotifyPropertyChanged(nameof(AvailableFilters));
                NotifyPropertyChanged(nameof(UseContinuousYaw));
            }
        }

        public bool ContinuousYawIgnorePrimaryGain
        {
            get
            {
                return ignorePrimaryGain;
            }
            set
            {
                if (ignorePrimaryGain == value)
                {
                    return;
                }
                ignorePrimaryGain = value;
                NotifyPropertyChanged(nameof(ContinuousYawIgnorePrimaryGain));
            }
        }

        [JsonIgnore]
        public bool IsContinuousYawEnabled
        {
            get
            {
                return isContinuousYawEnabled;
            }
            set
            {
                if (isContinuousYawEnabled == value)
                {
                    return;
                }
                isContinuousYawEnabled = value;
                // AvailableFilters is not announced here, because its result never reads
                // IsContinuousYawEnabled.
                NotifyPropertyChanged(nameof(ShowSoftLimitSettings));
                NotifyPropertyChanged(nameof(ShowWashout));
                NotifyPropertyChanged(nameof(ShowCorrectionCurve));
                NotifyPropertyChanged(nameof(IsContinuousYawEnabled));
            }
        }

        /// <summary>
        /// Not persisted, and not read by any property in this type.
        /// </summary>
        [JsonIgnore]
        public bool HasContinuousYaw
        {
            get
            {
                return hasContinuousYaw;
            }
            set
            {
                if (hasContinuousYaw == value)
                {
                    return;
                }
                hasContinuousYaw = value;
                NotifyPropertyChanged(nameof(HasContinuousYaw));
            }
        }

        [JsonIgnore]
        public override bool ShowSoftLimitSettings
        {
            get
            {
                // Hidden only when both flags are true. For example, with IsContinuousYawEnabled
                // true and UseContinuousYaw false, !true || !false gives true, so the section
                // stays visible.
                return !IsContinuousYawEnabled || !UseContinuousYaw;
            }
        }

        [JsonIgnore]
        public override bool ShowWashout
        {
            get
            {
                return !IsContinuousYawEnabled || !UseContinuousYaw;
            }
        }

        [JsonIgnore]
        public override bool ShowCorrectionCurve
        {
            get
            {
                return !IsContinuousYawEnabled || !UseContinuousYaw;
            }
        }

        [JsonIgnore]
        public override IEnumerable<ActivableFilterItem> AvailableFilters
        {
            get
            {
                if (UseContinuousYaw)
                {
                    // Keeps only the items whose Filter is an AccelerationFilterSettings; the
                    // as-cast gives null for any other type, which drops that item.
                    return base.AvailableFilters.Where(i => (i.Filter as AccelerationFilterSettings) != null);
                }
                return base.AvailableFilters;
            }
        }
    }
}
