/*
 * A settings view that keeps the current matrix profile's preview up to date and lets sliders
 * change by mouse wheel within 0 to 100. A render-priority timer ticks about every 16 ms, roughly
 * 60 times a second. It runs only between Loaded and Unloaded, and each tick refreshes the preview
 * only while the control is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using TaltaZa.Extensions;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using System.Windows.Threading;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// RGBMatrixDriverSettings.xaml 的交互逻辑
    /// </summary>
    public partial class RGBMatrixDriverSettings : UserControl
    {
        private DispatcherTimer refreshPreviewTimer;

        public RGBMatrixDriverSettings()
        {
            InitializeComponent();


            refreshPreviewTimer = new DispatcherTimer(DispatcherPriority.Render);
            refreshPreviewTimer.Interval = TimeSpan.FromMilliseconds(16);
            // The weak event manager keeps the timer's Tick subscription from holding a strong
            // reference to this control.
            WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(refreshPreviewTimer, "Tick", new EventHandler<EventArgs>(RefreshPreviewTimer_Tick));

            Loaded += new RoutedEventHandler(RGBDriverSettings_Loaded);
            Unloaded += new RoutedEventHandler(RGBDriverSettings_Unloaded);
        }

        private void RGBDriverSettings_Loaded(object sender, RoutedEventArgs e)
        {
            this.refreshPreviewTimer.Start();
        }
        private void RGBDriverSettings_Unloaded(object sender, RoutedEventArgs e)
        {
            this.refreshPreviewTimer.Stop();
        }

        private void RefreshPreviewTimer_Tick(object sender, EventArgs e)
        {
            if (this.IsVisible)
            {
                // The refresh is skipped when the data context or its current profile is null.
                this.GetDataContext<MatrixSettings>()?.CurrentProfile?.UpdatePreview();
            }
        }

        /// <summary>
        /// Removing the handler before adding it leaves one handler even if Loaded fires again.
        /// </summary>
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Slider).PreviewMouseWheel -= Slider_PreviewMouseWheel;
            (sender as Slider).PreviewMouseWheel += Slider_PreviewMouseWheel;
        }

        /// <summary>
        /// A standard wheel notch has a Delta of 120, so each notch moves the slider by
        /// SmallChange. With SmallChange 1 and Value 99, two notches up give 101, which is clamped
        /// to 100.
        /// </summary>
        private void Slider_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            (sender as Slider).Value = MathExtensions.Clamp(
                (sender as Slider).Value + (sender as Slider).SmallChange * e.Delta / 120, 0, 100);
        }

        private void ProfileList_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
