/*
 * WPF user control that exposes one bindable MotionDevice dependency property so that its XAML
 * markup, loaded by InitializeComponent, can bind to a device passed in from outside.
 */
using System.Windows;
using System.Windows.Controls;
using Simhub.Plugins.Motion.Settings;

#nullable enable

namespace SimHub.Plugins.Motion.MotionCompensation
{
    public partial class MotionCompensationLayersUI : UserControl
    {
        public MotionCompensationLayersUI()
        {
            InitializeComponent();
        }

        public MotionDevice MotionDevice
        {
            get => (MotionDevice)GetValue(MotionDeviceProperty);
            set => SetValue(MotionDeviceProperty, value);
        }
        /// <summary>
        /// Registered without metadata, so the default value is null and no callback runs when a
        /// new device is assigned; bindings still see each change through the property system.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty =
            DependencyProperty.Register(nameof(MotionDevice), typeof(MotionDevice), typeof(MotionCompensationLayersUI));
    }
}
