/*
 * WPF control code-behind that holds a Yaw6DofsEffect in one dependency property.
 */
using System.Windows;
using System.Windows.Controls;


namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    public partial class Yaw6DofsEffectUI : UserControl
    {
        /// <summary>
        /// The property is named SimpleRangeEffect but typed as the concrete Yaw6DofsEffect, so
        /// SetValue accepts only that type or a subclass.
        /// </summary>
        public static readonly DependencyProperty SimpleRangeEffectProperty = DependencyProperty.Register(nameof(SimpleRangeEffect), typeof(Yaw6DofsEffect),
            typeof(Yaw6DofsEffectUI));

        public Yaw6DofsEffectUI()
        {
            InitializeComponent();
        }

        public Yaw6DofsEffect SimpleRangeEffect
        {
            get => (Yaw6DofsEffect)GetValue(SimpleRangeEffectProperty);
            set => SetValue(SimpleRangeEffectProperty, value);
        }
    }
}
