/*
 * WPF control exposing four dependency properties for its XAML to bind: a stroke limit, a stroke,
 * and two untyped extra-settings objects. The code-behind adds no logic of its own. All four
 * default to null, so nothing is bound until a host assigns them.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common.UI
{
    public partial class ActuatorStrokeUI : UserControl
    {
        /// <summary>
        /// Registered without a change callback, so unlike ActuatorSpeedLimitsUI this control does
        /// not subscribe to changes on the assigned object.
        /// </summary>
        public static readonly DependencyProperty ActuatorStrokeLimitProperty = DependencyProperty.Register(nameof(ActuatorStrokeLimit), typeof(IActuatorStrokeLimit), typeof(ActuatorStrokeUI), new PropertyMetadata(null));
        public static readonly DependencyProperty ActuatorStrokeProperty = DependencyProperty.Register(nameof(ActuatorStroke), typeof(IActuatorStroke), typeof(ActuatorStrokeUI), new PropertyMetadata(null));
        /// <summary>
        /// Typed as object, so any value can be assigned without a type check at registration or on
        /// set.
        /// </summary>
        public static readonly DependencyProperty StrokeExtraSettingsProperty = DependencyProperty.Register(nameof(StrokeExtraSettings), typeof(object), typeof(ActuatorStrokeUI), new PropertyMetadata(null));
        public static readonly DependencyProperty TopStrokeExtraSettingsProperty = DependencyProperty.Register(nameof(TopStrokeExtraSettings), typeof(object), typeof(ActuatorStrokeUI), new PropertyMetadata(null));

        public ActuatorStrokeUI()
        {
            InitializeComponent();
        }

        public IActuatorStrokeLimit ActuatorStrokeLimit
        {
            get => (IActuatorStrokeLimit)GetValue(ActuatorStrokeLimitProperty);
            set => SetValue(ActuatorStrokeLimitProperty, value);
        }

        public IActuatorStroke ActuatorStroke
        {
            get => (IActuatorStroke)GetValue(ActuatorStrokeProperty);
            set => SetValue(ActuatorStrokeProperty, value);
        }

        public object StrokeExtraSettings
        {
            get => GetValue(StrokeExtraSettingsProperty);
            set => SetValue(StrokeExtraSettingsProperty, value);
        }

        /// <summary>
        /// Same contract as StrokeExtraSettings: any object, null by default, passed through
        /// unchanged to whatever binds it.
        /// </summary>
        public object TopStrokeExtraSettings
        {
            get => GetValue(TopStrokeExtraSettingsProperty);
            set => SetValue(TopStrokeExtraSettingsProperty, value);
        }

    }
}
