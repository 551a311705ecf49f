/*
 * WPF user control code-behind that holds a single IMotionEffect in a dependency property and has
 * no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    public partial class ChildOutputsSettings : UserControl
    {
        /// <summary>
        /// No default metadata is given, so MotionEffect reads null until it is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty MotionEffectProperty  = DependencyProperty.Register(nameof(MotionEffect), typeof(IMotionEffect), typeof(ChildOutputsSettings));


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
