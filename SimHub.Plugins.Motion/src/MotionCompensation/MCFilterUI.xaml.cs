/*
 * Exposes a motion device and a set of motion compensation filter settings as dependency
 * properties so the control's XAML can bind to them. The code-behind has no logic beyond loading
 * the XAML layout.
 */
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    public partial class MCFilterUI : UserControl
    {
        /// <summary>
        /// No metadata is given, so both properties default to null and changing them triggers
        /// nothing in this class.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty = DependencyProperty.Register(
            nameof(MotionDevice),
            typeof(MotionDevice),
            typeof(MCFilterUI)
        );

        public static readonly DependencyProperty MotionCompensationFilterSettingsProperty = DependencyProperty.Register(
            nameof(MotionCompensationFilterSettings),
            typeof(MotionCompensationFilterSettings),
            typeof(MCFilterUI)
        );

        /// <summary>
        /// InitializeComponent builds the XAML-defined children, which must exist before any
        /// binding to these properties can take effect.
        /// </summary>
        public MCFilterUI()
        {
            InitializeComponent();
        }

        public MotionDevice MotionDevice
        {
            get { return (MotionDevice)GetValue(MotionDeviceProperty); }
            set { SetValue(MotionDeviceProperty, value); }
        }

        public MotionCompensationFilterSettings MotionCompensationFilterSettings
        {
            get { return (MotionCompensationFilterSettings)GetValue(MotionCompensationFilterSettingsProperty); }
            set { SetValue(MotionCompensationFilterSettingsProperty, value); }
        }
    }
}
