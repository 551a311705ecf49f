/*
 * Exposes a motion device as a dependency property and, each time it is assigned, asks that
 * device's global filter settings to recompute which options are visible.
 */
using Simhub.Plugins.Motion.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    public partial class MCGlobalFilterSettingsUI : UserControl
    {
        /// <summary>
        /// The change callback fires on each new value assigned to the property.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty = DependencyProperty.Register(
            nameof(MotionDevice),
            typeof(MotionDevice),
            typeof(MCGlobalFilterSettingsUI),
            new FrameworkPropertyMetadata() { PropertyChangedCallback = onchange }
        );

        public MCGlobalFilterSettingsUI()
        {
            InitializeComponent();
        }

        public MotionDevice MotionDevice
        {
            get { return (MotionDevice)GetValue(MotionDeviceProperty); }
            set { SetValue(MotionDeviceProperty, value); }
        }

        /// <summary>
        /// Reads the device through the property instead of e.NewValue. When it is null, or its
        /// global settings are null, nothing is updated.
        /// </summary>
        private static void onchange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var mcgfui = (d as MCGlobalFilterSettingsUI);
            var md = mcgfui.MotionDevice;
            if (md != null)
            {
                md?.GlobalMotionCompensationFilterSettings?.UpdateVisibilties(md);
            }

        }
    }
}
