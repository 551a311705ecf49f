/*
 * A WPF control that exposes a motion device and any editor content as bindable dependency
 * properties, and handles a disable-motion click by awaiting the device's Disable with this
 * control passed in.
 */
using System.Windows;
using System.Windows.Controls;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Motion.UI
{
    public partial class AxisSettingsDialogHost : UserControl
    {
        /// <summary>
        /// Registered without metadata, so it defaults to null and has no change callback; the
        /// click handler checks for null itself.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty =
            DependencyProperty.Register(
                nameof(MotionDevice),
                typeof(MotionDevice),
                typeof(AxisSettingsDialogHost));

        public static readonly DependencyProperty EditorContentProperty =
            DependencyProperty.Register(
                nameof(EditorContent),
                typeof(object),
                typeof(AxisSettingsDialogHost));

        public AxisSettingsDialogHost()
        {
            this.InitializeComponent();
        }

        public MotionDevice MotionDevice
        {
            get { return (MotionDevice)this.GetValue(MotionDeviceProperty); }
            set { this.SetValue(MotionDeviceProperty, value); }
        }

        public object EditorContent
        {
            get { return this.GetValue(EditorContentProperty); }
            set { this.SetValue(EditorContentProperty, value); }
        }

        /// <summary>
        /// Returns at once when no device is bound.
        /// </summary>
        private async void DisableMotion_Click(object sender, RoutedEventArgs e)
        {
            if (this.MotionDevice == null)
            {
                return;
            }

            // The sender may not be a Button, so the enable and disable steps are skipped in that
            // case.
            var button = sender as Button;
            if (button != null)
            {
                // This blocks repeat clicks while Disable is awaited.
                button.IsEnabled = false;
            }

            try
            {
                await this.MotionDevice.Disable(this);
            }
            finally
            {
                // This runs even if Disable throws, so the button is not left disabled.
                if (button != null)
                {
                    button.IsEnabled = true;
                }
            }
        }
    }
}
