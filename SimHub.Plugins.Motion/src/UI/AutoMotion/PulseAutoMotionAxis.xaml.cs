/*
 * Code-behind for a WPF user control that takes a HapticsPulseSettings object through one
 * dependency property for its markup to bind against.
 */
using SimHub.Plugins.Motion.Models;

using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI.AutoMotion
{
    /// <summary>
    /// Interaction logic for PulseAutoMotionAxis.xaml
    /// </summary>
    public partial class PulseAutoMotionAxis : UserControl
    {
        /// <summary>
        /// Named AutoMotionStateAxisSettings but registered with type HapticsPulseSettings, so
        /// bindings from XAML must supply that type; the default is null.
        /// </summary>
        public static readonly DependencyProperty AutoMotionStateAxisSettingsProperty = DependencyProperty.Register(nameof(AutoMotionStateAxisSettings),
            typeof(HapticsPulseSettings), typeof(PulseAutoMotionAxis), new PropertyMetadata(null));

        public PulseAutoMotionAxis()
        {
            InitializeComponent();
        }

        public HapticsPulseSettings AutoMotionStateAxisSettings
        {
            get { return (HapticsPulseSettings)GetValue(AutoMotionStateAxisSettingsProperty); }
            set { SetValue(AutoMotionStateAxisSettingsProperty, value); }
        }

    }
}
