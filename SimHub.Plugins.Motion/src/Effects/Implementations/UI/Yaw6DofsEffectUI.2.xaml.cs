/*
 * Settings control for the yaw 6-DOF effect, holding that effect in a dependency property the XAML
 * can bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for Yaw6DofsEffectUI.xaml
    /// </summary>
    public partial class Yaw6DofsEffectUI : UserControl
    {
        /// <summary>
        /// Despite its name, SimpleRangeEffect is typed as Yaw6DofsEffect and defaults to null
        /// until an effect is assigned.
        /// </summary>
        public static readonly DependencyProperty SimpleRangeEffectProperty = DependencyProperty.Register(nameof(SimpleRangeEffect), typeof(Yaw6DofsEffect), typeof(Yaw6DofsEffectUI), new PropertyMetadata(null));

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
