/*
 * Settings control that carries the motion effect whose child outputs it shows, held as a WPF
 * dependency property so the XAML can bind to it.
 */
using SimHub.Plugins.Motion.Contracts;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for ChildOutputsSettings.xaml
    /// </summary>
    public partial class ChildOutputsSettings : UserControl
    {
        /// <summary>
        /// Registered with a null default, so the property is null until an effect is assigned.
        /// </summary>
        public static readonly DependencyProperty MotionEffectProperty = DependencyProperty.Register(nameof(MotionEffect), typeof(IMotionEffect), typeof(ChildOutputsSettings), new PropertyMetadata(null));

        public ChildOutputsSettings()
        {
            InitializeComponent();
        }

        public IMotionEffect MotionEffect
        {
            get => (IMotionEffect)GetValue(MotionEffectProperty);
            set => SetValue(MotionEffectProperty, value);
        }
    }
}
