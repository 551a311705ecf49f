/*
 * A window that exposes the plugin's MotionPluginSettings as a dependency property so its markup
 * can bind to it. It has no logic of its own beyond building its components.
 */
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.UI;
using System.Windows;

namespace SimHub.Plugins.Motion.UI.CompactView
{
    /// <summary>
    /// Logique d'interaction pour InputDataView.xaml
    /// </summary>
    public partial class InputDataView : SHMetroWindow
    {
        public InputDataView()
        {
            this.InitializeComponent();
        }

        public MotionPluginSettings MotionPluginSettings
        {
            get { return (MotionPluginSettings)GetValue(MotionPluginSettingsProperty); }
            set { SetValue(MotionPluginSettingsProperty, value); }
        }

        /// <summary>
        /// Registered with a null default, so the window shows nothing bound until settings are
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty MotionPluginSettingsProperty =
          DependencyProperty.Register("MotionPluginSettings", typeof(MotionPluginSettings), typeof(InputDataView),
          new PropertyMetadata(null));
    }
}
