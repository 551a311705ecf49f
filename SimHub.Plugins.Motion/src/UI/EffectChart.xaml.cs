/*
 * Hosts a window that charts one motion effect and closes itself when the active profile or the
 * current device changes. When the window loads, one handler is subscribed to both change events
 * on the effect's parent settings. That handler unsubscribes and closes the window. The Closed
 * handler unsubscribes again, which also covers the case where the window was closed some other
 * way.
 */
namespace SimHub.Plugins.Motion.UI
{
    using SimHub.Plugins.Motion.Contracts;
    using SimHub.Plugins.UI;
    using Simhub.Plugins.Motion.Models;
    using Newtonsoft.Json;
    using System;
    using System.Windows;

    public partial class EffectChart : SHMetroWindow
    {
        public static readonly DependencyProperty MotionEffectProperty =
            DependencyProperty.Register(nameof(MotionEffect), typeof(IMotionEffect), typeof(EffectChart), new PropertyMetadata(null));

        public static readonly DependencyProperty ComponentChartProperty =
            DependencyProperty.Register(nameof(ComponentChart), typeof(ComponentChart), typeof(EffectChart), new PropertyMetadata(null));

        public EffectChart()
        {
            InitializeComponent();
            Loaded += EffectChart_Loaded;
            Closed += EffectChart_Closed;
        }

        private void EffectChart_Loaded(object sender, RoutedEventArgs e)
        {
            // MotionEffect and its ParentProfile must already be set when the window loads,
            // because both are dereferenced here without null checks.
            MotionEffect.ParentProfile.Settings.CurrentProfileChanged += Settings_CurrentProfileChanged;
            MotionEffect.ParentProfile.Settings.MotionPluginSettings.CurrentDeviceChanged += Settings_CurrentProfileChanged;
        }

        private void Settings_CurrentProfileChanged(object sender, EventArgs e)
        {
            // Unsubscribing before closing means the settings objects no longer hold a reference
            // to this window.
            MotionEffect.ParentProfile.Settings.CurrentProfileChanged -= Settings_CurrentProfileChanged;
            MotionEffect.ParentProfile.Settings.MotionPluginSettings.CurrentDeviceChanged -= Settings_CurrentProfileChanged;
            this.Close();
        }

        private void EffectChart_Closed(object sender, EventArgs e)
        {
            // Null-conditional access lets closing succeed even if no effect was ever assigned.
            // Removing a handler that was already removed does no harm.
            var settings = MotionEffect?.ParentProfile?.Settings;
            if (settings == null) return;
            settings.CurrentProfileChanged -= Settings_CurrentProfileChanged;
            settings.MotionPluginSettings.CurrentDeviceChanged -= Settings_CurrentProfileChanged;
        }

        public IMotionEffect MotionEffect
        {
            get { return (IMotionEffect)GetValue(MotionEffectProperty); }
            set { SetValue(MotionEffectProperty, value); }
        }
       
        public ComponentChart ComponentChart
        {
            get { return (ComponentChart)GetValue(ComponentChartProperty); }
            set { SetValue(ComponentChartProperty, value); }
        }
    }
}
