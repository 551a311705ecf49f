/*
 * WPF control that takes an ISpeedLimitSettings through a dependency property and listens to its
 * PropertyChanged. On each change it rewrites three explanatory strings from the current speeds.
 * Angular preset buttons write fixed degrees-per-second values back into the settings, and a reset
 * button clears the overflow hit counters on the settings' geometry.
 */
using SimHub.Plugins.Motion.MotionCompensation;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common.UI
{
    public partial class ActuatorSpeedLimitsUI : UserControl
    {
        /// <summary>
        /// The changed callback moves the event subscription whenever a new settings object is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ActuatorSpeedLimitProperty = DependencyProperty.Register(nameof(ActuatorSpeedLimit), typeof(ISpeedLimitSettings), typeof(ActuatorSpeedLimitsUI), new PropertyMetadata(null, changed));
        public static readonly DependencyProperty TypicalLinearTimeProperty = DependencyProperty.Register(nameof(TypicalLinearTime), typeof(string), typeof(ActuatorSpeedLimitsUI), new PropertyMetadata(""));
        public static readonly DependencyProperty TypicalTimeUpToDownProperty = DependencyProperty.Register(nameof(TypicalTimeUpToDown), typeof(string), typeof(ActuatorSpeedLimitsUI), new PropertyMetadata(""));
        public static readonly DependencyProperty TypicalTimeLeftToRightProperty = DependencyProperty.Register(nameof(TypicalTimeLeftToRight), typeof(string), typeof(ActuatorSpeedLimitsUI), new PropertyMetadata(""));

        public ActuatorSpeedLimitsUI()
        {
            InitializeComponent();
        }

        public ISpeedLimitSettings ActuatorSpeedLimit
        {
            get => (ISpeedLimitSettings)GetValue(ActuatorSpeedLimitProperty);
            set => SetValue(ActuatorSpeedLimitProperty, value);
        }

        /// <summary>
        /// Unsubscribing from the old object before subscribing to the new one stops a replaced
        /// settings object from still updating this control. The direct handler call with nulls
        /// fills the texts at once instead of waiting for the first change.
        /// </summary>
        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
                (e.OldValue as ISpeedLimitSettings).PropertyChanged -= (d as ActuatorSpeedLimitsUI).ActuatorSpeedLimit_PropertyChanged;

            if (e.NewValue != null)
                (e.NewValue as ISpeedLimitSettings).PropertyChanged += (d as ActuatorSpeedLimitsUI).ActuatorSpeedLimit_PropertyChanged;

            if(e.NewValue != null)
            (d as ActuatorSpeedLimitsUI).ActuatorSpeedLimit_PropertyChanged(null, null);
        }

        /// <summary>
        /// Each text is updated only when the settings implement that interface, and any other text
        /// keeps its earlier value (empty by default).
        /// </summary>
        private void ActuatorSpeedLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var angularSpeedLimit = ActuatorSpeedLimit as IAngularSpeedLimit;
            // Roll text divides 24° of travel by the speed, e.g. 8 °/s gives 24 / 8 = 3.0s.
            if (angularSpeedLimit != null)
                TypicalTimeLeftToRight = $"On a platform allowing +/- 12° of roll, this will take  {(24.0 / angularSpeedLimit.ActuatorsSpikeFilterDegreesPerSecond).ToString("0.0")}s to complete the travel from the full left to the full right position.";

            var linearSpeedLimit = ActuatorSpeedLimit as ILinearActuatorSpeedLimit;
            // Stroke text divides 150 mm by the speed, e.g. 100 mm/s gives 1.5s.
            if (linearSpeedLimit != null)
                TypicalTimeUpToDown = $"On a platform using 150mm actuators, this means it will take {(150.0 / linearSpeedLimit.ActuatorsSpikeFilterMmPerSecond).ToString("0.0")}s to complete the travel from the full down to the full up position.";

            var aLineardof = ActuatorSpeedLimit as ILinearSpeedLimit;
            // Linear text divides 200 mm by the speed, e.g. 50 mm/s gives 4.0s.
            if (aLineardof != null)
                TypicalLinearTime = $"On a platform Allowing -100/+100 linear travel over a DOF, this means it will take {(200.0 / aLineardof.ActuatorsLinearSpeedLimitMmPerSecond).ToString("0.0")}s to complete the travel from one limit to another (200mm).";
        }

        public string TypicalLinearTime
        {
            get => (string)GetValue(TypicalLinearTimeProperty);
            set => SetValue(TypicalLinearTimeProperty, value);
        }

        public string TypicalTimeUpToDown
        {
            get => (string)GetValue(TypicalTimeUpToDownProperty);
            set => SetValue(TypicalTimeUpToDownProperty, value);
        }

        public string TypicalTimeLeftToRight
        {
            get => (string)GetValue(TypicalTimeLeftToRightProperty);
            set => SetValue(TypicalTimeLeftToRightProperty, value);
        }

        /// <summary>
        /// Each angular preset casts the bound settings to IAngularSpeedLimit, so the settings must
        /// implement it. By the roll text these presets give 24/4 = 6.0s, 24/8 = 3.0s, 24/25 ≈ 1.0s
        /// and 24/30 = 0.8s.
        /// </summary>
        private void secureAngularPreset_Click(object sender, RoutedEventArgs e)
        {
            ((IAngularSpeedLimit)ActuatorSpeedLimit).ActuatorsSpikeFilterDegreesPerSecond = 4.0;
        }

        private void mediumAngularPreset_Click(object sender, RoutedEventArgs e)
        {
            ((IAngularSpeedLimit)ActuatorSpeedLimit).ActuatorsSpikeFilterDegreesPerSecond = 8.0;
        }

        private void fastAngularPreset_Click(object sender, RoutedEventArgs e)
        {
            ((IAngularSpeedLimit)ActuatorSpeedLimit).ActuatorsSpikeFilterDegreesPerSecond = 25.0;
        }

        private void veryfastAngularPreset_Click(object sender, RoutedEventArgs e)
        {
            ((IAngularSpeedLimit)ActuatorSpeedLimit).ActuatorsSpikeFilterDegreesPerSecond = 30;
        }

        /// <summary>
        /// Goes through the settings' Geometry, so both the settings and their Geometry must be set
        /// when clicked.
        /// </summary>
        private void resetCounters_Click(object sender, RoutedEventArgs e)
        {
            ActuatorSpeedLimit.Geometry.ResetOverflowHitCounters();
        }
    }
}
