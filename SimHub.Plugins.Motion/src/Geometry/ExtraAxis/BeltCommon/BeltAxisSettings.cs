/*
 * Holds the settings of a belt axis: calibration and parking flags, the center position and
 * offset, the pull and release limits, the spike-filter rate and a spline filter. Each setter
 * returns early when the value is unchanged. Otherwise it raises change notifications for its own
 * property and for any derived read-only values built from it, so bound views refresh. Limit
 * changes arrive through AxisLimitingChanged, which reapplies settings on the attached geometry
 * (when there is one) and then re-clamps CenterPosition. Spline filter changes also reapply the
 * geometry settings.
 */
using Newtonsoft.Json;
using SimHub.Plugins.GenericResponseFilters;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltCommon
{
    public class BeltAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
    {
        public bool KeepParkedWhenGameNotConnected
        {
            get => m_KeepParkedWhenGameNotConnected;
            set
            {
                if (m_KeepParkedWhenGameNotConnected == value) return;
                m_KeepParkedWhenGameNotConnected = value;
                RaisePropertyChanged(nameof(KeepParkedWhenGameNotConnected));
            }
        }

        /// <summary>
        /// Defaults to true, so a new settings object keeps the axis parked while no game is
        /// connected.
        /// </summary>
        private bool m_KeepParkedWhenGameNotConnected = true;
        /// <summary>
        /// With Populate handling, saved JSON that lacks IsCalibrated deserializes to true, while a
        /// newly constructed object starts false (see m_IsCalibrated).
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsCalibrated
        {
            get => m_IsCalibrated;
            set
            {
                if (m_IsCalibrated == value)
                    return;
                m_IsCalibrated = value;

                RaisePropertyChanged(nameof(IsCalibrated));
            }
        }
        /// <summary>
        /// Created once per settings object; the constructor subscribes to its SettingsChanged.
        /// </summary>
        public SplineFilter SplineFilter { get; } = new StartEndLockedSplineFilter();

        /// <summary>
        /// Starting values: park at 2, offset range 10, center 30, spike filter 500 percent per
        /// second.
        /// </summary>
        private double m_KeepParkedPosition = 2;
        private double m_OffsetRange = 10;
        private double m_CenterPosition = 30;
        private double m_ActuatorsSpikeFilterPercentPerSecond = 500;

        /// <summary>
        /// Handlers run in subscription order, so the geometry reapply is wired before the limits
        /// exist and runs before the center clamp. The default limits are release 28 and pull 75.
        /// </summary>
        public BeltAxisSettings()
        {
            AxisLimitingChanged += (s, e) => Geometry?.ApplySettings();
            ReleaseLimit = new AxisLimit(this)
            {
                Limit = 28,
            };
            PullLimit = new AxisLimit(this)
            {
                Limit = 75,
            };
            AxisLimitingChanged += BeltAxisSettings_AxisLimitingChanged;
            SplineFilter.SettingsChanged += (s, e) => Geometry?.ApplySettings();
        }

        /// <summary>
        /// Clamps the center to the range from ReleaseLimit to PullLimit minus 2. Because Min runs
        /// after Max, the Min wins when the limits overlap: with release 28 and pull 29, a center
        /// of 30 becomes 28, then 27.
        /// </summary>
        private void BeltAxisSettings_AxisLimitingChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(MaxCenter));
            CenterPosition = Math.Max(CenterPosition, ReleaseLimit.Limit);
            CenterPosition = Math.Min(CenterPosition, PullLimit.Limit - 2);

            RaisePropertyChanged(nameof(MaxReleasePercent));
        }
        [JsonIgnore]
        public BeltAxisBase BeltAxisBase => Geometry as BeltAxisBase;
        [JsonIgnore]
        public double MaxCenter => PullLimit.Limit - 2;
        [JsonIgnore]
        public double CenterPositionWithinRange
        {
            // Expresses CenterPosition on a 0 to 100 scale relative to the span between the
            // release and pull limits, and the setter converts back the other way.
            get => CenterPosition.Map(ReleaseLimit.Limit, PullLimit.Limit, 0, 100);
            set
            {
                if (CenterPositionWithinRange == value)
                    return;
                CenterPosition = value.UnMap(ReleaseLimit.Limit, PullLimit.Limit, 0, 100);
                RaisePropertyChanged(nameof(CenterPositionWithinRange));

            }
        }
        [JsonIgnore]
        public double MaxReleasePercent
        {
            get
            {
                // The offset-shifted maxPull and maxRelease only decide whether a positive range
                // exists. The returned ratio uses the unshifted limits.
                var maxPull = (PullLimit.Limit / 100.0 + CenterOffset / 100.0).Clamp(0, 1);
                var maxRelease = (ReleaseLimit.Limit / 100.0 + CenterOffset / 100.0).Clamp(0, 1);

                var centerPortion = (CenterPosition / 100.0).Clamp(0, 1);

                var maxPullPortion = (PullLimit.Limit / 100.0).Clamp(0, 1);
                var maxReleasePortion = (ReleaseLimit.Limit / 100.0).Clamp(0, 1);



                // Returns 0 when the shifted pull is not above the shifted release, for example
                // when a large offset clamps both to 1.
                if (maxPull - maxRelease > 0)
                {
                    // The negative ratio of the center's distance above release to its distance
                    // below pull. With the defaults (center 0.30, release 0.28, pull 0.75) this is
                    // -(0.02 / 0.45) * 100 ≈ -4.44.
                    var maxRelPercent = -(((centerPortion - maxReleasePortion) / (maxPullPortion - centerPortion)) * 100);
                    return maxRelPercent;
                }
                else
                    return 0;
            }
        }
        private bool m_UseCorrectionCurve;
        public bool UseCorrectionCurve
        {
            get => m_UseCorrectionCurve;
            set
            {

                if (m_UseCorrectionCurve == value)
                    return;
                m_UseCorrectionCurve = value;

                RaisePropertyChanged(nameof(UseCorrectionCurve));
            }
        }
        public bool KeepParked
        {
            get => m_KeepParked;
            set
            {

                if (m_KeepParked == value)
                    return;
                m_KeepParked = value;

                RaisePropertyChanged(nameof(KeepParked));
            }
        }

        public AxisLimit PullLimit { get; }

        /// <summary>
        /// MaxReleasePercent is notified as well, because the offset feeds its range check.
        /// </summary>
        public double CenterOffset
        {
            get => m_CenterOffset;
            set
            {
                if (m_CenterOffset == value)
                    return;
                m_CenterOffset = value;

                RaisePropertyChanged(nameof(MaxReleasePercent));
                RaisePropertyChanged(nameof(CenterOffset));

            }
        }

        public double KeepParkedPosition
        {
            get => m_KeepParkedPosition;
            set
            {
                if (m_KeepParkedPosition == value)
                    return;
                m_KeepParkedPosition = value;

                RaisePropertyChanged(nameof(KeepParkedPosition));
            }
        }

        public double OffsetRange
        {
            get => m_OffsetRange;
            set
            {
                if (m_OffsetRange == value)
                    return;
                m_OffsetRange = value;

                RaisePropertyChanged(nameof(OffsetRange));
            }
        }

        public AxisLimit ReleaseLimit { get; }
        public event EventHandler AxisLimitingChanged;
        /// <summary>
        /// Lets other code, such as the AxisLimit objects built with this instance, fire the limit
        /// event. That triggers both the geometry reapply and the center clamp.
        /// </summary>
        public void InvokeAxisLimitingChanged() => AxisLimitingChanged?.Invoke(this, new EventArgs());

        /// <summary>
        /// The setter applies no clamping; the center is only clamped when AxisLimitingChanged
        /// fires. Both derived center values are notified here.
        /// </summary>
        public double CenterPosition
        {
            get => m_CenterPosition; set
            {
                if (m_CenterPosition == value)
                    return;
                m_CenterPosition = value;

                RaisePropertyChanged(nameof(CenterPositionWithinRange));
                RaisePropertyChanged(nameof(MaxReleasePercent));
                RaisePropertyChanged(nameof(CenterPosition));

            }
        }

        /// <summary>
        /// Also notifies TypicalTimeReleasedPull, which is computed from this rate.
        /// </summary>
        public double ActuatorsSpikeFilterPercentPerSecond
        {
            get => m_ActuatorsSpikeFilterPercentPerSecond;
            set
            {
                if (m_ActuatorsSpikeFilterPercentPerSecond == value)
                    return;
                m_ActuatorsSpikeFilterPercentPerSecond = value;
                RaisePropertyChanged(nameof(TypicalTimeReleasedPull));
                RaisePropertyChanged(nameof(ActuatorsSpikeFilterPercentPerSecond));
            }
        }

        private bool m_BoundsEasing;
        private bool m_IsCalibrated = false;
        private double m_CenterOffset = 0;
        private bool m_KeepParked;

        public bool BoundsEasing
        {
            get => m_BoundsEasing;
            set
            {
                if (m_BoundsEasing == value)
                    return;
                m_BoundsEasing = value;
                RaisePropertyChanged(nameof(BoundsEasing));
            }
        }
        private bool m_ResetOffsetAtStartup;

        public bool ResetOffsetAtStartup
        {
            get => m_ResetOffsetAtStartup;
            set
            {
                if (m_ResetOffsetAtStartup == value)
                    return;
                m_ResetOffsetAtStartup = value;
                RaisePropertyChanged(nameof(ResetOffsetAtStartup));
            }
        }

        /// <summary>
        /// Full travel is 100 percent, so the time is 100 divided by the rate. The default of 500
        /// gives "0.2s".
        /// </summary>
        [JsonIgnore]
        public string TypicalTimeReleasedPull => "This means it will take " + (100.0 / ActuatorsSpikeFilterPercentPerSecond).ToString("0.0") + "s to complete the travel from the full released to the full tension position.";
    }
}
