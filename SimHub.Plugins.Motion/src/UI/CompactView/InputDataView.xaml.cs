/*
 * Window code-behind that only exposes the motion plugin settings as a dependency property. The
 * XAML view can then bind to them once the host assigns them.
 */
using SimHub.Plugins.UI;
using System.Windows;

namespace SimHub.Plugins.Motion.UI.CompactView
{
    /// <summary>
    /// Logica di interazione per InputDataView.xaml
    /// </summary>
    public partial class InputDataView : SHMetroWindow
    {
        /// <summary>
        /// Registered with a null default, so the window shows no settings until
        /// MotionPluginSettings is assigned.
        /// </summary>
        public static readonly DependencyProperty MotionPluginSettingsProperty = DependencyProperty.Register(
            "MotionPluginSettings", typeof(Simhub.Plugins.Motion.Settings.MotionPluginSettings), typeof(InputDataView), new PropertyMetadata(null));
        public InputDataView()
        {
            InitializeComponent();
        }

        public Simhub.Plugins.Motion.Settings.MotionPluginSettings MotionPluginSettings
        {
            get => (Simhub.Plugins.Motion.Settings.MotionPluginSettings)GetValue(MotionPluginSettingsProperty);
            set => SetValue(MotionPluginSettingsProperty, value);
        }
    }
}
